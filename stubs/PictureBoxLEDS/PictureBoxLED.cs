// Stand-in for the bitmapped LED library (namespaces PictureBoxLEDS and PictureBoxLED16x16),
// which no registry serves. Only what fMain calls: a PictureBoxLED shows its 16x16 cell of the
// sprite sheet in its PictureBox. Sheet layout: 16-pixel columns by state (on, off),
// 16-pixel rows by colour (red, green), round shapes from the top.
using System.Drawing;
using System.Windows.Forms;

using PictureBoxLED16x16;

namespace PictureBoxLED16x16
{
    public interface IBitmapLED
    {
        void LedOn();
        void LedOff();
    }

    public static class LED16x16
    {
        public enum LED_COLOR
        {
            RED,
            GREEN
        }

        public enum LED_STATE
        {
            ON,
            OFF
        }

        public enum LED_TYPE
        {
            ROUND
        }
    }
}

namespace PictureBoxLEDS
{
    public class PictureBoxLED : IBitmapLED
    {
        const int CellSize = 16;
        readonly PictureBox pbox;
        readonly Bitmap image;
        readonly LED16x16.LED_COLOR color;

        public PictureBoxLED(Control parent, PictureBox pbox, Bitmap image)
            : this(parent, pbox, image, LED16x16.LED_COLOR.RED, LED16x16.LED_STATE.OFF, LED16x16.LED_TYPE.ROUND)
        {
        }

        public PictureBoxLED(Control parent, PictureBox pbox, Bitmap image, LED16x16.LED_COLOR color,
            LED16x16.LED_STATE state, LED16x16.LED_TYPE type)
        {
            this.pbox = pbox;
            this.image = image;
            this.color = color;
            Show(state);
        }

        public void LedOn()
        {
            Show(LED16x16.LED_STATE.ON);
        }

        public void LedOff()
        {
            Show(LED16x16.LED_STATE.OFF);
        }

        void Show(LED16x16.LED_STATE state)
        {
            Rectangle cell = new Rectangle((int)state * CellSize, (int)color * CellSize, CellSize, CellSize);
            pbox.Image = image.Clone(cell, image.PixelFormat);
        }
    }
}
