/*
 * Stores a fixed-size two-dimensional grid of _T in a flat ArrayList, row by row, where cell (x,
 * y) is at index y * width + x. Get and Set check coordinates and log on failure. The integer
 * indexer returns default for reads out of range and ignores such writes.
 */
using System;
using System.Collections;
using UnityEngine;

/*
 * Generic grid class
 */
public class Grid<_T> : IEnumerable
{
    //
    // Members
    //
    protected ArrayList	m_Grid;
    protected int	m_Width;
    protected int	m_Height;

    #region Methods
    /// <summary>
    /// Fills every cell with default(_T) up front, so indexed reads and writes work without earlier
    /// adds. Invalid sizes are logged, but construction continues.
    /// </summary>
    public Grid(int _Width, int _Height)
    {
        if (_Width <= 0 || _Height <= 0)
        {
            Debug.LogError("Invalid grid size");
        }
        
        m_Grid = new ArrayList(_Width * _Height);
        for (int i = 0; i < _Height * _Width; i++)
        {
            m_Grid.Add(default(_T));
        }
        m_Width = _Width;
        m_Height = _Height;
    }

    /// <summary>
    /// Leaves m_Grid null for subclasses, which must assign it before Count, Clear or the accessors
    /// are used.
    /// </summary>
    protected Grid()
    {
        m_Width  = 0;
        m_Height = 0;
        m_Grid   = null;
    }

    public int Width
    {
        get { return m_Width; }
    }
    
    public int Height
    {
        get { return m_Height; }
    }

    public int Count
    {
        get { return m_Grid.Count; }
    }
    
    /// <summary>
    /// In a grid 4 wide, (1, 2) maps to 2 * 4 + 1 = 9. Out-of-range coordinates are logged and map
    /// to 0, the cell at (0, 0).
    /// </summary>
    public int IndexOf(int _x, int _y)
    {
        if (_x >= 0 && _x < m_Width && _y >= 0 && _y < m_Height)
        {
            return _y * m_Width + _x;
        }
        Debug.LogError("Invalid grid coordinates (" + _x+ ", " + _y + ")");
        return 0;
    }
    
    public IEnumerator GetEnumerator()
    {
        return m_Grid.GetEnumerator();
    }
    
    /// <summary>
    /// Keeps the dimensions and resets every cell to default(_T).
    /// </summary>
    public void Clear()
    {
        m_Grid.Clear();
        for (int i = 0; i < m_Height * m_Width; i++)
        {
            m_Grid.Add(default(_T));
        }
    }
    
    public _T Get(int _x, int _y)
    {
        if (_x >= 0 && _x < m_Width && _y >= 0 && _y < m_Height)
        {
            return (_T)m_Grid[IndexOf(_x, _y)];
        }
        Debug.LogError("Invalid grid indexes");;
        return default(_T);
    }
    
    public void Set(int _x, int _y, _T _Value)
    {
        if (_x >= 0 && _x < m_Width && _y >= 0 && _y < m_Height)
        {
            m_Grid[IndexOf(_x, _y)] = _Value;
        }
        else
        {
            Debug.LogError("Invalid grid indexes");
        }
    }
    public _T this[int _id]
    {
        get
        {
            if(0 <= _id && _id < m_Grid.Count)
            {
                return (_T)m_Grid[_id];
            }
            else
            {
                return default(_T);
            }
        }
        set
        {
            if (0 <= _id && _id < m_Grid.Count)
            {
                m_Grid[_id] = value;
            }
        }
    }
    #endregion
}
