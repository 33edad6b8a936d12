using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;

namespace BrightIdeasSoftware
{

/// <summary>
/// Draws one image per item when the aspect is a collection, left to right from the cell's top-left
/// corner; items without an image take no space.
/// </summary>
public class ImagesRenderer : BaseRenderer
{
    /// <summary>
    /// Draw our aspect
    /// </summary>
    public override void Render(Graphics g, Rectangle r)
    {
        this.DrawBackground(g, r);
        // Any aspect that is not an ICollection, including null or a single value, gets only the
        // background.
        var i = this.Aspect as System.Collections.ICollection;

        // Can't do anything without our images
        if (i == null)
        {
            return;
        }

        Point pt = r.Location;
        foreach (object x in i)
        {
            Image bitmap = this.GetImage(x);
            if (bitmap != null)
            {
                g.DrawImage(bitmap, pt);
                pt.X += bitmap.Width + this.Spacing;
            }
        }
    }
}

public class MultiImageRenderer : BaseRenderer
{
    /// <summary>
    /// Gets or sets the selector of the image that is drawn repeatedly.
    /// </summary>
    public object ImageSelector;
    public int MinimumValue = 0;
    public int MaxNumberImages = 10;
    public int MaximumValue = 100;

    public MultiImageRenderer()
    {
    }

    public MultiImageRenderer(object imageSelector, int maxImages, int minValue, int maxValue) : this()
    {
        this.ImageSelector = imageSelector;
        this.MaxNumberImages = maxImages;
        this.MinimumValue = minValue;
        this.MaximumValue = maxValue;
    }

    /// <summary>
    /// Render the value.
    /// Value is expected to be a number between MinimumValue and MaximumValue.
    /// </summary>
    public override void Render(Graphics g, Rectangle r)
    {
        this.DrawBackground(g, r);

        Image image = this.GetImage(this.ImageSelector);
        if (image == null)
        {
            return;
        }

        if (!(this.Aspect is IConvertible))
        {
            return;
        }

        // Convert our value into a number of images
        var val = (this.Aspect as IConvertible).ToDouble(NumberFormatInfo.InvariantInfo);
        int numImages;
        if (val <= this.MinimumValue)
        {
            numImages = 0;
        }
        else if (val < this.MaximumValue)
        {
            // Example with MinimumValue 0, MaximumValue 100 and 10 images: 35 gives 1 + 350/100 =
            // 4, and 99 gives 1 + 9 = 10. Any value just above the minimum shows one image.
            numImages = 1 + (int)((this.MaxNumberImages * (val - this.MinimumValue)) / (this.MaximumValue - this.MinimumValue));
        }
        else
        {
            numImages = this.MaxNumberImages;
        }

        // If our cell is too small to hold one entire image, we scale it down.

        // Calculate how much space we have to draw the bar graph
        int width = image.Width;
        int height = image.Height;

        // If the height of the cell is shorter than the images, scale down the image
        if (r.Height < image.Height)
        {
            // Keeps the aspect ratio: a 32x32 image in a 16 px high cell is drawn 16x16.
            width = (int)((float)image.Width * r.Height / image.Height);
            height = r.Height;
        }

        // Center our bar graph in the cell's rectangle
        Rectangle r2 = r;
        // The width is reserved for the full number of images, so a partial bar starts where a
        // full one would. Example: 16 px images, 10 of them, Spacing 2 gives 178 px.
        r2.Width = width * this.MaxNumberImages + (this.Spacing * (this.MaxNumberImages - 1));
        r2.Height = height;

        r2 = this.AlignRectangle(r, r2);

        // Draw each bar
        for (int i = 0; i < numImages; i++)
        {
            g.DrawImage(image, r2.X, r2.Y, width, height);
            r2.X += width + this.Spacing;
        }
    }
}
/// <summary>
/// Treats the aspect as bit flags and draws the image of every added key whose bits are all set, in
/// the order the keys were added.
/// </summary>
public class FlagRenderer<T> : BaseRenderer
    {
        public void Add(T key, object imageSelector)
        {
            // The key must convert to int, as enums and integer types do. Adding a key again
            // replaces its selector and moves it to the end of the drawing order.
            int k = ((IConvertible)key).ToInt32(NumberFormatInfo.InvariantInfo);
            this.imageMap[k] = imageSelector;
            this.keysInOrder.Remove(k);
            this.keysInOrder.Add(k);
        }

        public override void Render(Graphics g, Rectangle r)
        {
            this.DrawBackground(g, r);

            // The aspect must convert to int; a null aspect throws here.
            int val = ((IConvertible)this.Aspect).ToInt32(NumberFormatInfo.InvariantInfo);

            Point pt = r.Location;
            foreach (int k in this.keysInOrder)
            {
                // A key of 0 always matches, and a key with several bits needs all of them set.
                if ((val & k) == k)
                {
                    Image bitmap = this.GetImage(this.imageMap[k]);
                    if (bitmap != null)
                    {
                        g.DrawImage(bitmap, pt);
                        pt.X += bitmap.Width + this.Spacing;
                    }
                }
            }
        }

        private List<int> keysInOrder = new List<int>();
        private Dictionary<int, object> imageMap = new Dictionary<int, object>();
    }

}
