/*
 * Plain data records for template elements: fixed text, identified output text, bitmaps, and lines
 * or rectangles, each holding its position, size and page definition.
 */
namespace Privemex.Framework
{
    #region Templates Section
    public class TemplateInTextClass2
    {
        /// <summary>
        /// These fields are internal, so only code in the same assembly can read or set them.
        /// </summary>
        internal double Left, Top, Width, Height;
        internal TemplateTextAlignment Alignment;
        internal string Text, FontName;
        internal double FontSize;
        internal bool FontBold, FontItalic, FontUnderline;
        internal double RotationAngle;
        internal TemplatePagesDefinition Pages;
    }

    public class TemplateOutTextClass2
    {
        internal double Left, Top, Width, Height;
        internal TemplateTextAlignment Alignment;
        internal string Identifier, FontName;
        internal double FontSize;
        internal bool FontBold, FontItalic;
        internal TemplatePagesDefinition Pages;
        /// <summary>
        /// OutData sits beside Identifier, so each output field carries its own string.
        /// </summary>
        internal string OutData;
    }

    public class TemplateImagesClass2
    {
        internal System.Drawing.Bitmap bitmap;
        internal double Left, Top, Width, Height;
        internal TemplatePagesDefinition Pages;
    }

    public class TemplateLinesClass2
    {
        /// <summary>
        /// Protected internal also lets derived classes in other assemblies reach these fields.
        /// </summary>
        protected internal double X1, Y1, X2, Y2;
        protected internal bool Rectangle, Obaque;
        protected internal int FillColor;
        protected internal TemplatePagesDefinition Pages;
    }
    #endregion
}
