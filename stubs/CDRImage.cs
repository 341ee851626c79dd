// Stand-in for the image object that the native CDRImageProcessLib server works on, handed to it as
// IDispatch: an 8-bit grey image, row by row, with the metadata and signature that its calls set.
namespace Stubs
{
    using System.Collections.Generic;

    public class CDRImage
    {
        public CDRImage(int width, int height, byte[] pixels)
        {
            this.Width = width;
            this.Height = height;
            this.Pixels = pixels;
        }

        public int Width { get; set; }
        public int Height { get; set; }
        public byte[] Pixels { get; set; }
        public string Metadata { get; set; } = "";
        public string Signature { get; set; }
    }

    /// <summary>
    /// What ProcessusMaximus hands out as pImageListOut: the images it made, in order.
    /// </summary>
    public class CDRImageList : List<CDRImage>
    {
    }
}
