namespace Tests
{
    using System;
    using CDRImageProcessLib;
    using Stubs;
    using Xunit;

    /// <summary>
    /// Each group of calls through new CDRImageProcessor(), as a user calls it, on the stand-in server.
    /// </summary>
    public class ProcessorTests
    {
        private readonly CDRImageProcessor processor;

        static ProcessorTests()
        {
            ImageProcessorFactory.Register();
        }

        public ProcessorTests()
        {
            this.processor = new CDRImageProcessor();
        }

        private static CDRImage Spot() => new CDRImage(3, 3, new byte[] { 10, 10, 10, 10, 250, 10, 10, 10, 10 });

        private static string Text(CDRImage image) => image.Width + "x" + image.Height + ":" + string.Join(",", image.Pixels);

        private static string After(Action<object> call, CDRImage image)
        {
            call(image);
            return Text(image);
        }

        private static string After(Action<object> call, int width, int height, params byte[] pixels) => After(call, new CDRImage(width, height, pixels));

        [Fact]
        public void Orientation()
        {
            Assert.Equal("2x3:2,1,4,3,6,5", After(this.processor.FlipLeftRight, 2, 3, 1, 2, 3, 4, 5, 6));
            Assert.Equal("2x3:5,6,3,4,1,2", After(this.processor.FlipUpDown, 2, 3, 1, 2, 3, 4, 5, 6));
            Assert.Equal("2x3:6,5,4,3,2,1", After(this.processor.Rotate180, 2, 3, 1, 2, 3, 4, 5, 6));
            Assert.Equal("3x2:5,3,1,6,4,2", After(this.processor.Rotate90, 2, 3, 1, 2, 3, 4, 5, 6));
            Assert.Equal("3x2:2,4,6,1,3,5", After(this.processor.Rotate270, 2, 3, 1, 2, 3, 4, 5, 6));
        }

        [Fact]
        public void ToneAndOneGreyStaying()
        {
            Assert.Equal("3x1:255,200,0", After(this.processor.Invert, 3, 1, 0, 55, 255));
            Assert.Equal("3x1:0,64,255", After(this.processor.MaxContrast, 3, 1, 10, 20, 50));
            Assert.Equal("4x1:0,0,128,255", After(this.processor.Equalize, 4, 1, 10, 10, 20, 40));
            Assert.Equal("2x1:7,7", After(this.processor.MaxContrast, 2, 1, 7, 7));
            Assert.Equal("2x1:7,7", After(this.processor.Equalize, 2, 1, 7, 7));
        }

        [Fact]
        public void FiltersClampAndTakeTheNearestPixelAtTheBorder()
        {
            Assert.Equal("3x3:10,0,10,0,255,0,10,0,10", After(this.processor.Sharpen, Spot()));
            Assert.Equal("3x3:255,128,128,128,128,128,128,128,0", After(this.processor.Emboss, Spot()));
            Assert.Equal("3x3:10,10,10,10,10,10,10,10,10", After(this.processor.SpotRemover, Spot()));
        }

        [Fact]
        public void RevealerBlendsWithEachParameterAsSet()
        {
            var data = new REVEALER_PARAMS { image1_cursor1 = 0, image1_cursor2 = 200, image1_weight = 1, image2_cursor1 = 100, image2_cursor2 = 150, image2_weight = 2, orig_weight = 4, apply_spot_remover = 1 };
            Assert.Equal("3x1:30,120,120", After(image => this.processor.Revealer(image, data), 3, 1, 40, 250, 120));
            Assert.Equal("3x1:40,250,120", After(image => this.processor.Revealer(image, new REVEALER_PARAMS { apply_spot_remover = 1 }), 3, 1, 40, 250, 120));
        }

        [Fact]
        public void Stretch()
        {
            Assert.Equal("4x1:1,1,2,2", After(image => this.processor.Stretch(image, 4, 1), 2, 2, 1, 2, 3, 4));
        }

        [Fact]
        public void ProcessusMaximus()
        {
            CDRImage image = Spot(), small = new CDRImage(2, 2, new byte[4]);
            object list;
            string xml = "", mapName = "";
            Assert.False(this.processor.IsProcessusMaximusAvailable(small));
            Assert.True(this.processor.IsProcessusMaximusAvailable(image));
            Assert.False(this.processor.ProcessusMaximus(small, out list, ref xml));
            Assert.Null(list);
            Assert.True(this.processor.ProcessusMaximus(image, out list, ref xml));
            var images = (CDRImageList) list;
            Assert.Equal(new[] { "3x3:0,0,0,0,255,0,0,0,0", "3x3:10,0,10,0,255,0,10,0,10" }, new[] { Text(images[0]), Text(images[1]) });
            Assert.Equal("<ProcessusMaximus images=\"2\" exposure=\"0.144\"/>", xml);
            Assert.Equal(Text(Spot()), Text(image));
            Assert.True(this.processor.ProcessusMaximusMapping(image, Spot(), ref mapName));
            Assert.Equal("3x3", mapName);
            Assert.False(this.processor.ProcessusMaximusMapping(image, small, ref mapName));
        }

        [Fact]
        public void MetadataAndSigning()
        {
            CDRImage image = Spot();
            Assert.Equal("", this.processor.GetMaximusMetadata(image));
            this.processor.SetMaximusMetadata(image, "<scan id=\"7\"/>");
            Assert.Equal("<scan id=\"7\"/>", this.processor.GetMaximusMetadata(image));
            this.processor.SignMaximusImage(image, "key");
            Assert.Equal("3a9b04fba4b7fc8b4f2857faa9bd16242904ae53294202129297554668184bd8", image.Signature);
            this.processor.SignMaximusImage(image, "other key");
            Assert.NotEqual("3a9b04fba4b7fc8b4f2857faa9bd16242904ae53294202129297554668184bd8", image.Signature);
            image.Pixels[0] = 11;
            this.processor.SignMaximusImage(image, "key");
            Assert.NotEqual("3a9b04fba4b7fc8b4f2857faa9bd16242904ae53294202129297554668184bd8", image.Signature);
        }

        [Fact]
        public void ComputeExposure()
        {
            Assert.Equal(0.3, this.processor.ComputeExposure(new CDRImage(2, 1, new byte[] { 51, 102 })), 10);
        }
    }
}
