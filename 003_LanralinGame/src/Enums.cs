using System;

namespace Lanralin.Game
{
    /// <summary>
    /// Enumeration for Game Modes.
    /// </summary>
    public enum gameMode : int
    {
        Arena = 0,
        Maze  = 1,
        Race  = 2,
    }

    /// <summary>
    /// Enumeration for Positron Cameras.
    /// </summary>
    public enum positronCameras : int
    {
        Crashed = 0,
        Default = 1,
        FirstPerson = 2,
        Max = 3,
    }

    /// <summary>
    /// Enumeration for Menu States.
    /// </summary>
    public enum menuState : int
    {
        Start = 1,
        Type  = 1,
        Arena = 2,
        Maze  = 3,
        Race  = 4,
        ModeSelect = 5,
        SpeedSelect = 6,
        RacingSelect = 7,
        SelectLevelArena = 8,
        QuickSelect = 9,
        ToughSelect = 10,
        ExtremeSelect = 11,
        BikeSelect = 12,
        BikeSelectTough = 13,
        BikeSelectExtreme = 14,
    }
}
