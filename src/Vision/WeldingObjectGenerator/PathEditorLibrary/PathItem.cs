/*
 * Stores one segment of a generated path: whether it is a line or an arc, the indices of its first
 * and last points in the source point list, its end coordinates and, for arcs, its center and
 * radius.
 */
using System;

namespace WeldingCommon.Vision.WeldingObjectGenerator.PathEditorLibrary
{
    /// <summary>
    /// Type, indices and radius are fixed by the constructor; coordinates are set through the Set
    /// methods and read back through out parameters.
    /// </summary>
    public class PathItem
    {
        public enum _PathType
        {
            Line,
            Arc
        }

        private _PathType m_Type;

        private Int32 m_startPointIndex;
        private Int32 m_endPointIndex;

        private Int64 m_startX;
        private Int64 m_startY;

        private Int64 m_endX;
        private Int64 m_endY;

        /// <summary>
        /// Zero for lines, which use the default; PathEditor stores arc radii in plain coordinate
        /// units.
        /// </summary>
        private UInt32 m_Radius;

        /// <summary>
        /// Left at zero unless SetCenter is called, which PathEditor does only for arcs.
        /// </summary>
        private Int64 m_centerX;
        private Int64 m_centerY;

        public PathItem(_PathType type, Int32 start, Int32 end, UInt32 radi = 0)
        {
            m_Type = type;

            m_startPointIndex = start;
            m_endPointIndex = end;

            m_Radius = radi;
        }

        public _PathType GetPathType()
        {
            return m_Type;
        }

        public void GetStartEndIndex(out Int32 start, out Int32 end)
        {
            start = m_startPointIndex;

            end = m_endPointIndex;

        }

        public UInt32 GetRadius()
        {
            return m_Radius;
        }

        public void SetStart(Int64 x, Int64 y)
        {
            m_startX = x;
            m_startY = y;
        }

        public void SetEnd(Int64 x, Int64 y)
        {
            m_endX = x;
            m_endY = y;
        }

        public void SetCenter(Int64 x, Int64 y)
        {
            m_centerX = x;
            m_centerY = y;
        }

        public void GetStart(out Int64 x, out Int64 y)
        {
            x = m_startX;
            y = m_startY;
        }

        public void GetEnd(out Int64 x, out Int64 y)
        {
            x = m_endX;
            y = m_endY;
        }

        public void GetCenter(out Int64 x, out Int64 y)
        {
            x = m_centerX;
            y = m_centerY;
        }
    }
}
