/*
 * Pairs a game name with whether that game is marked favourite.
 */
using UnityEngine;

public class FavouriteVO
{
    public bool isFavourite;
    public string gameName;
}
