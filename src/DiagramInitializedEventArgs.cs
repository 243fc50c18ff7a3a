/*
 * Carries an x and y offset as event data. Both values are set once in the constructor and read
 * back through getter-only properties.
 */
using System;

namespace Dalsavex.WelmeTix.Diagramming
{
    public class DiagramInitializedEventArgs: EventArgs
    {
        public int XOffSet
        {
            get
            {
                return _xOffset;
            }
        }
        public int YOffSet
        {
            get
            {
                return _yOffset;
            }
        }
        #region "Member variable declaration"
        /// <summary>
        /// The -1 initializers never survive, because the only constructor assigns both fields.
        /// </summary>
        private int _xOffset =  -1;
        private int _yOffset = -1;
        #endregion
        public DiagramInitializedEventArgs(int xOffset, int yOffset)
        {
            _xOffset = xOffset;
            _yOffset = yOffset;
        }
    }
}
