/*
 * Holds a width and a height as floats, settable through the constructor or either property.
 */
namespace WeldingCommon.Settings
{
    public class TELVINIXSizeF
    {
        private float width;
        private float height;

        /// <summary>
        /// Values are stored as given with no range check, so zero or negative sizes are kept.
        /// </summary>
        public TELVINIXSizeF(float width, float height)
        {
            Width = width;
            Height = height;
        }
    
        public float Width
        {
            get
            {
                return width;
            }
            set
            {
                width = value;
            }
        }

        public float Height
        {
            get
            {
                return height;
            }
            set
            {
                height = value;
            }
        }
    }
}
