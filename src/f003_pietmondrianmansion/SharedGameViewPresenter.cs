/*
 * Holds the shared color palette. ColorClass pairs a name with a wall color and a window color,
 * and SharedGameViewPresenter builds six of them in a fixed order. Init sets up the palette, so CC
 * stays null until Init or ColorSetup has run.
 */
using System.Collections.Generic;
using UnityEngine;

namespace f003_pietmondrianmansion {
[System.Serializable]
//color name and their rgb
public class ColorClass {
    public string name;
    public Color wall;
    public Color window;
    public bool isUsed;
    public ColorClass(string name, Color wall, Color window) {
        this.name = name;
        this.wall = wall;
        this.window = window;
        isUsed = false;
    }
}
public class SharedGameViewPresenter : GameViewPresenterBase {

    List<ColorClass> _CC;
    public List<ColorClass> CC {
        get {
            return _CC;
        }
    }

    /// <summary>
    /// Each call replaces the list with a new one, so earlier isUsed flags are lost and any
    /// reference to the old list still points at the old entries.
    /// </summary>
    public void ColorSetup() {
        _CC = new List<ColorClass>();
        //red
        _CC.Add(new ColorClass("紅", new Color32(181, 69, 63, 255),
        new Color32(171, 79, 60, 255)));
        //blue
        _CC.Add(new ColorClass("藍", new Color32(14, 116, 179, 255),
        new Color32(45, 144, 207, 255)));
        //green
        _CC.Add(new ColorClass("綠", new Color32(36, 135, 76, 255),
        new Color32(46, 153, 89, 255)));
        //yellow
        _CC.Add(new ColorClass("黃", new Color32(245, 175, 51, 255),
        new Color32(222, 161, 56, 255)));
        //white
        _CC.Add(new ColorClass("白", new Color32(250, 249, 242, 255),
        new Color32(255, 247, 230, 255)));
        //purple
        _CC.Add(new ColorClass("紫", new Color32(145, 72, 179, 255),
        new Color32(147, 95, 184, 255)));
    }

    public void Init() {
        base.Init();
        ColorSetup();
    }

}
}
