/*
 * Builds and tracks the stack of floor views under floorParent in creation order, so
 * listOfFloor[i] is floor i and is labeled i + 1. Init must supply the color list before
 * CreateFloor runs. CreateFloor looks up the wall and window colors by floorColorId and gives each
 * floor the same warm light color. Appear lights a floor and removes its shade, and Disappear does
 * the reverse.
 */
using System.Collections.Generic;
using UnityEngine;

namespace f003_pietmondrianmansion {
public class FloorViewPresenter : GameViewPresenterBase {

    public FloorView floorPrefab;
    public GameObject rooftopPrefab;
    public GameObject floorParent;

    [Header("setup by script")]
    public List<ColorClass> CC;

    public List<FloorView> listOfFloor;
    public GameObject rooftop;

    Color32 Light = new Color32(237, 217, 170, 255);

    public void Init(List<ColorClass> _cc) {
        listOfFloor = new List<FloorView>();
        CC = _cc;
    }

    public void CreateFloor(FloorAttr _attr) {
        FloorView floor = Instantiate(floorPrefab, floorParent.transform);
        Color wall = CC[_attr.floorColorId].wall;
        Color window = CC[_attr.floorColorId].window;
        floor.CreateFloor(_attr, wall, window, Light);
        listOfFloor.Add(floor);
    }

    public void ShowFloorNum(int index) {
        listOfFloor[index].ShowFloorNum(index + 1);
    }

    public void CreateRoofTop() {
        rooftop = Instantiate(rooftopPrefab, floorParent.transform);
    }

    public void ChangingLightsColor(int index, float percentage) {
        listOfFloor[index].ChangeWindowsLightColor(percentage);
    }

    public void Appear(int index) {
        listOfFloor[index].LightsOn();
        listOfFloor[index].BlackOut();
    }

    public void Disappear(int index) {
        listOfFloor[index].LightsOff();
        listOfFloor[index].BlackIn();
    }

    /// <summary>
    /// Destroys all floors and the rooftop, then starts a fresh list so that indices restart at
    /// zero.
    /// </summary>
    public void ResetAllItem() {
        for(var i = 0; i < listOfFloor.Count; i++) {
            Destroy(listOfFloor[i].gameObject);
        }
        if(rooftop != null) {
            Destroy(rooftop);
        }
        listOfFloor = new List<FloorView>();
    }
}
}
