/*
 * Serializable data for a sprite packer. SPAction pairs an add or remove action type with a
 * resource and a sprite info. SPSpriteInfo derives a display name and a comparison size from
 * whichever of its target sprite or source object is set, and it sorts by that name.
 */
using System;
using UnityEngine;

namespace SimpleSpritePacker {
    [Serializable]
    public class SPAction {
        public enum ActionType {
            Sprite_Add,
            Sprite_Remove,
        }

        public ActionType actionType;
        public UnityEngine.Object resource;
        public SPSpriteInfo spriteInfo;
    }

    [Serializable]
    public class SPSpriteInfo : IComparable<SPSpriteInfo> {
        public UnityEngine.Object source;
        public Sprite targetSprite;

        /// <summary>
        /// targetSprite wins over source here, which is the reverse of the priority used by
        /// sizeForComparison.
        /// </summary>
        public string name {
            get {
                if (targetSprite != null) {
                    return targetSprite.name;
                } else if (source != null) {
                    return source.name;
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// A Texture2D source gives its pixel width and height, and a Sprite source gives its rect
        /// size. A source of any other type returns zero without falling back to targetSprite.
        /// </summary>
        public Vector2 sizeForComparison {
            get {
                if (source != null) {
                    if (source is Texture2D) {
                        return new Vector2((source as Texture2D).width, (source as Texture2D).height);
                    } else if (source is Sprite) {
                        return (source as Sprite).rect.size;
                    }
                } else if (targetSprite != null) {
                    return targetSprite.rect.size;
                }

                return Vector2.zero;
            }
        }

        /// <summary>
        /// Sorting uses the derived name, so two entries with neither object set both compare as
        /// empty.
        /// </summary>
        public int CompareTo(SPSpriteInfo other)
        {
            return name.CompareTo(other.name);
        }
    }
}
