/*
 * Serializable tree describing the layouts found in a working directory. Each layout file lists
 * its elements, and each element lists its properties, with element and property types carried as
 * plain strings. Every list starts empty rather than null, so the ToString overrides can count
 * items on freshly created objects.
 */
using System;
using System.Collections.Generic;

namespace Screens.Exchange.Packets
{
    [Serializable]
    public class RenderLayoutsOnDiskPacket
    {
        public string WorkingDirectory { get; set; }
        public List<RenderLayoutOnDisk> Layouts { get; set; } = new List<RenderLayoutOnDisk>();

        /// <summary>
        /// Prints the directory followed by the layout count, e.g. "=&gt; 3 Layouts" for three
        /// layouts. Setting Layouts to null makes this throw.
        /// </summary>
        public override string ToString()
        {
            return $"{WorkingDirectory} => {Layouts.Count} Layouts";
        }
    }
    
    [Serializable]
    public class RenderLayoutOnDisk
    {
        public string Filename { get; set; }
        public List<RenderLayoutOnDiskElement> Elements { get; set; } = new List<RenderLayoutOnDiskElement>();
        
        public override string ToString()
        {
            return $"{Filename} => {Elements.Count} Elements";
        }
    }
    
    [Serializable]
    public class RenderLayoutOnDiskElement
    {
        public string ElementName { get; set; }
        public string ElementType { get; set; }
        
        public List<RenderLayoutOnDiskProperty> Properties { get; set; } = new List<RenderLayoutOnDiskProperty>();

        public override string ToString()
        {
            return $"{ElementName} ({ElementType}) => {Properties.Count} Properties";
        }
    }
    
    [Serializable]
    public class RenderLayoutOnDiskProperty
    {
        public string PropertyName { get; set; }
        public string PropertyType { get; set; }
        
        public override string ToString()
        {
            return $"{PropertyName} ({PropertyType})";
        }
    }
}
