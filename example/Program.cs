// A caller's use of the library: create the processor and call it on an image. Here the stand-in
// server in stubs/ plays the native one, so it is registered first.
namespace Example
{
    using System;
    using CDRImageProcessLib;
    using Stubs;

    public static class Program
    {
        public static void Main()
        {
            ImageProcessorFactory.Register();
            CDRImageProcessor processor = new CDRImageProcessor();
            var image = new CDRImage(4, 3, new byte[] { 0, 20, 40, 60, 80, 100, 120, 140, 160, 180, 200, 220 });
            Print("before", image);
            processor.Rotate90(image);
            processor.Invert(image);
            Print("after Rotate90 and Invert", image);
            Console.WriteLine("exposure: {0:F3}", processor.ComputeExposure(image));
        }

        private static void Print(string title, CDRImage image)
        {
            Console.WriteLine("{0} ({1} x {2}):", title, image.Width, image.Height);
            for (int y = 0; y < image.Height; y++)
            {
                for (int x = 0; x < image.Width; x++)
                    Console.Write("{0,4}", image.Pixels[y * image.Width + x]);
                Console.WriteLine();
            }
        }
    }
}
