using System;

/// <summary>
/// The result of a search for singular peaks (As spikes at columns and wall ends) on the importer's
/// grid: a score per cell in 0..1 with its palette slot. Cells and PaletteIndex are [Nx, Nz], as
/// the grids are.
/// </summary>
public class LiraSingularityPostprocessor
{
    [Serializable]
    public class Settings
    {
    }

    public enum CellStatus
    {
        Empty,
        Normal,
        Singular
    }

    public struct Cell
    {
        public CellStatus Status;
        public float Score01;
    }

    public class Result
    {
        public bool HasPotential;
        public int Nx;
        public int Nz;
        public Cell[,] Cells;
        public int[,] PaletteIndex;
    }
}
