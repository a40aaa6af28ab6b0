/*
 * Binds a tag, named by path, to a data offset so that the binary schema entry it extends can read
 * the tag's value. ResolveReferences looks the tag up in the configuration and takes its data
 * type. Writeability is kept in Direction and is pushed to the tag when one is attached through
 * the setters. The XML constructor and Export keep the element name, TagEntry or MbrTag, so an
 * element is written back under the name it was read with.
 */
namespace SELLELIN.valreNo.EditModel
{
    using System;
    using System.Data;
    using System.Globalization;
    using System.Xml;
    using SELLELIN.valreNo.EditModel.Schemas;

    public class MbrTag : AbstractBinarySchemaEntry, ICloneable
    {
        private bool fromTagEntry;
        private int dataOffset;
        private TagInst tagInst;

        public bool FromTagEntry
        {
            get { return fromTagEntry; }
            set { fromTagEntry = value; }
        }


        public string TagPath
        {
            get { return this.Name; }
        }

        public int DataOffset
        {
            get { return this.dataOffset; }
            set { this.dataOffset = value; }
        }

        /// <summary>
        /// The base class reads at dataOffset.
        /// </summary>
        public override int Offset
        {
            get { return this.dataOffset; }
        }

        public TagInst TagInst
        {
            get { return tagInst; }
            set
            {
                tagInst = value;
                if(tagInst != null)
                {
                    // Attaching a tag adopts its type and pushes this entry's writeability onto
                    // it.
                    this.Type = tagInst.Type;
                    this.tagInst.Writeable = this.Writeable;
                }
            }
        }

        public bool Writeable
        {
            get { return this.Direction == ParameterDirection.InputOutput; }
            set
            {
                if(this.tagInst != null) this.tagInst.Writeable = value;
                // Writeable maps to Direction InputOutput, and false maps to Input.
                this.Direction = value ? ParameterDirection.InputOutput : ParameterDirection.Input;
            }
        }

        public MbrTag(TagInst tag) : base()
        {
            this.tagInst = tag;
            this.Name = tag.ShortPath;
            this.Type = tag.Type;
            this.dataOffset = 0;
        }
        public MbrTag(string tagPath, int dataOffset) : base(tagPath, null)
        {
            this.dataOffset = dataOffset;
        }
        public MbrTag(XmlElement elem)
        {
            // Remembers whether the element was a TagEntry, so Export writes the same element
            // name.
            this.fromTagEntry = elem.Name == "TagEntry";
            this.Name = elem.GetAttribute("_TagName");
            this.dataOffset = int.Parse(elem.GetAttribute("_BlkOfs"), CultureInfo.InvariantCulture);
        }

        public override bool ResolveReferences(Config config)
        {
            this.IsValid = true;
            this.ReasonInvalid = null;
            // The field is assigned directly, so unlike the TagInst setter this does not push
            // Writeable to the tag.
            this.tagInst =  config.ResolvePath(this.TagPath) as TagInst;
            if(this.tagInst != null) this.Type = this.tagInst.Type;
            else
            {
                this.IsValid = false;
                this.ReasonInvalid = "Tag " + this.TagPath + " is missing";
            }
            return this.IsValid;
        }

        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement elem = fromTagEntry ? doc.CreateElement("TagEntry") : doc.CreateElement("MbrTag");
            elem.SetAttribute("_TagName", this.Name);
            elem.SetAttribute("_BlkOfs", this.dataOffset.ToString(CultureInfo.InvariantCulture.NumberFormat));
            return elem;
        }

        public override object GetData(BFDocument doc)
        {
            TagData tagData = (TagData)doc.Data;
            // The tag's own data is wrapped in a new document with the same timestamp, and the
            // base reader decodes it from there.
            return base.GetData(new BFDocument(tagData.Data, doc.Timestamp, -1));
        }

        public override object Clone()
        {
            // MemberwiseClone is shallow, so the copy refers to the same tag instance.
            return this.MemberwiseClone();
        }
    }
}
