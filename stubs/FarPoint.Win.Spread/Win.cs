// Стоит вместо: FarPoint.Win (общая часть FarPoint Spread): рамки ячеек, кнопка FpButton,
// элемент-кнопка с картинкой ButtonElement, картинка Picture. Рисование — средствами System.Drawing.
namespace FarPoint.Win
{
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.Windows.Forms;

    /// <summary>
    /// Рамка ячейки или элемента.
    /// </summary>
    public interface IBorder
    {
        /// <summary>
        /// Толщина рамки в пикселях.
        /// </summary>
        int Thickness { get; }

        /// <summary>
        /// Рисует рамку по краю прямоугольника.
        /// </summary>
        void Paint(Graphics g, Rectangle r);
    }

    /// <summary>
    /// Рамка из линии заданного цвета и толщины; толщина 0 не рисует ничего.
    /// </summary>
    public class LineBorder : IBorder
    {
        private readonly Color _color;

        public LineBorder(Color color, int thickness = 1)
        {
            _color = color;
            Thickness = thickness;
        }

        public int Thickness { get; }

        public void Paint(Graphics g, Rectangle r)
        {
            using (var pen = new Pen(_color))
            {
                for (int i = 0; i < Thickness; i++)
                {
                    g.DrawRectangle(pen, r.X + i, r.Y + i, r.Width - 1 - 2 * i, r.Height - 1 - 2 * i);
                }
            }
        }
    }

    /// <summary>
    /// Две рамки, вложенные одна в другую, с промежутком заданного цвета.
    /// </summary>
    public class CompoundBorder : IBorder
    {
        private readonly IBorder _outer;
        private readonly IBorder _inner;
        private readonly int _spacing;
        private readonly Color _spacingColor;

        public CompoundBorder(IBorder outer, IBorder inner, int spacing, Color spacingColor)
        {
            _outer = outer;
            _inner = inner;
            _spacing = spacing;
            _spacingColor = spacingColor;
        }

        public int Thickness
        {
            get { return _outer.Thickness + _spacing + _inner.Thickness; }
        }

        public void Paint(Graphics g, Rectangle r)
        {
            _outer.Paint(g, r);
            Rectangle gap = Rectangle.Inflate(r, -_outer.Thickness, -_outer.Thickness);
            new LineBorder(_spacingColor, _spacing).Paint(g, gap);
            _inner.Paint(g, Rectangle.Inflate(gap, -_spacing, -_spacing));
        }
    }

    public enum BevelBorderType
    {
        Raised,
        Lowered
    }

    /// <summary>
    /// Объёмная рамка: светлые верх и лево, тёмные низ и право (для вдавленной — наоборот).
    /// </summary>
    public class BevelBorder : IBorder
    {
        private readonly Color _light;
        private readonly Color _dark;

        public BevelBorder(BevelBorderType type, Color highlight, Color shadow, int thickness)
        {
            _light = type == BevelBorderType.Raised ? highlight : shadow;
            _dark = type == BevelBorderType.Raised ? shadow : highlight;
            Thickness = thickness;
        }

        public int Thickness { get; }

        public void Paint(Graphics g, Rectangle r)
        {
            using (var light = new Pen(_light))
            using (var dark = new Pen(_dark))
            {
                for (int i = 0; i < Thickness; i++)
                {
                    int left = r.Left + i, top = r.Top + i, right = r.Right - 1 - i, bottom = r.Bottom - 1 - i;
                    g.DrawLine(light, left, top, right, top);
                    g.DrawLine(light, left, top, left, bottom);
                    g.DrawLine(dark, left, bottom, right, bottom);
                    g.DrawLine(dark, right, top, right, bottom);
                }
            }
        }
    }

    public enum TextAlign
    {
        Left,
        Right
    }

    public enum RenderStyle
    {
        Normal,
        Stretch,
        StretchAndScale
    }

    public enum HorizontalAlignment
    {
        Left,
        Center,
        Right
    }

    public enum VerticalAlignment
    {
        Top,
        Center,
        Bottom
    }

    /// <summary>
    /// Картинка с режимом масштабирования, прозрачным цветом и выравниванием.
    /// </summary>
    public class Picture
    {
        private readonly Image _image;
        private readonly RenderStyle _style;
        private readonly Color _transparentColor;
        private readonly HorizontalAlignment _horizontal;
        private readonly VerticalAlignment _vertical;

        public Picture(Image image, RenderStyle style, Color transparentColor, HorizontalAlignment horizontal, VerticalAlignment vertical)
        {
            _image = image;
            _style = style;
            _transparentColor = transparentColor;
            _horizontal = horizontal;
            _vertical = vertical;
        }

        internal void Paint(Graphics g, Rectangle r)
        {
            if (_image == null || r.Width <= 0 || r.Height <= 0)
            {
                return;
            }
            Size size = _image.Size;
            if (_style == RenderStyle.Stretch)
            {
                size = r.Size;
            }
            else if (_style == RenderStyle.StretchAndScale)
            {
                float scale = System.Math.Min((float)r.Width / size.Width, (float)r.Height / size.Height);
                size = new Size((int)(size.Width * scale), (int)(size.Height * scale));
            }
            int x = _horizontal == HorizontalAlignment.Left ? r.X : _horizontal == HorizontalAlignment.Right ? r.Right - size.Width : r.X + (r.Width - size.Width) / 2;
            int y = _vertical == VerticalAlignment.Top ? r.Y : _vertical == VerticalAlignment.Bottom ? r.Bottom - size.Height : r.Y + (r.Height - size.Height) / 2;
            using (var attributes = new ImageAttributes())
            {
                attributes.SetColorKey(_transparentColor, _transparentColor);
                g.DrawImage(_image, new Rectangle(x, y, size.Width, size.Height), 0, 0, _image.Width, _image.Height, GraphicsUnit.Pixel, attributes);
            }
        }
    }

    /// <summary>
    /// Элемент, рисуемый в ячейке.
    /// </summary>
    public interface IElement
    {
        void OnPaintBackground(Graphics g, Rectangle r);

        void OnPaint(Graphics g, Rectangle r);
    }

    /// <summary>
    /// Кнопка, рисуемая в ячейке: фон, рамка и картинка.
    /// </summary>
    public class ButtonElement : IElement
    {
        /// <summary>
        /// AlignText is stored but never read, and this stub draws no text at all; FarPoint's
        /// ButtonElement uses this setting to place its caption next to its picture.
        /// </summary>
        public TextAlign AlignText { get; set; }

        public Picture ForegroundImage { get; set; }

        public IBorder Border { get; set; }

        public void OnPaintBackground(Graphics g, Rectangle r)
        {
            g.FillRectangle(SystemBrushes.Control, r);
        }

        public void OnPaint(Graphics g, Rectangle r)
        {
            int inset = 0;
            if (Border != null)
            {
                Border.Paint(g, r);
                inset = Border.Thickness;
            }
            if (ForegroundImage != null)
            {
                ForegroundImage.Paint(g, Rectangle.Inflate(r, -inset, -inset));
            }
        }
    }

    /// <summary>
    /// Кнопка FarPoint (обычная кнопка WinForms).
    /// </summary>
    public class FpButton : Button
    {
    }

    /// <summary>
    /// Элемент выбора из нескольких вариантов (переключатели).
    /// </summary>
    public class FpMultiOption : Control
    {
    }
}
