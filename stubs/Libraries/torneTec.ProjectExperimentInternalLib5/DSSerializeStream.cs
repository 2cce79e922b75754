// Stand-in for torneTec.ProjectExperimentInternalLib5 (the XDesk frame's project manager): a section stream kept in
// memory and written to and read from a file (XML), for the project, experiment and local settings information of
// the components. A section comes into being when something is written into it; a section only opened stays missing.
using System.Globalization;
using System.Xml.Linq;

namespace torneTec.ProjectExperimentInternalLib5
{
    /// <summary>
    /// A section stream held in memory (<see cref="IDSSerialize"/>, <see cref="IDSSerializeExt"/>, <see cref="IDSStreamInfo"/>).
    /// </summary>
    public class DSSerializeStream : IDSSerializeExt, IDSStreamInfo
    {
        private readonly Section root;
        private Section current;

        /// <summary>Initializes a new instance of the <see cref="DSSerializeStream"/> class, empty.</summary>
        /// <param name="streamName">The name of the stream.</param>
        public DSSerializeStream(string streamName)
        {
            this.StreamName = streamName;
            this.root = new Section(string.Empty, null) { Exists = true };
            this.current = this.root;
        }

        /// <inheritdoc/>
        public string StreamName { get; }

        /// <inheritdoc/>
        public string SectionName => this.current.Name;

        /// <inheritdoc/>
        public int CurrentSectionVersion
        {
            get => this.current.Version;
            set
            {
                this.current.Version = value;
                this.current.Materialize();
            }
        }

        /// <summary>Reads a stream from a file written by <see cref="Save"/>; an empty stream if the file does not exist.</summary>
        /// <param name="path">The file.</param>
        /// <param name="streamName">The name of the stream.</param>
        /// <returns>The stream, positioned at its root section.</returns>
        public static DSSerializeStream Load(string path, string streamName)
        {
            DSSerializeStream stream = new DSSerializeStream(streamName);
            if (File.Exists(path))
            {
                ReadSection(XDocument.Load(path).Root, stream.root);
            }

            return stream;
        }

        /// <summary>Writes the whole stream (all sections, whichever is current) to a file.</summary>
        /// <param name="path">The file.</param>
        public void Save(string path)
        {
            new XDocument(WriteSection(this.root)).Save(path);
        }

        /// <summary>Makes the root section the current section again.</summary>
        public void Rewind()
        {
            this.current = this.root;
            this.root.Cursor = 0;
        }

        /// <inheritdoc/>
        public int OpenSection(ref string name)
        {
            Section section;
            if (string.IsNullOrEmpty(name))
            {
                if (this.current.Cursor >= this.current.Children.Count)
                {
                    return 1;
                }

                section = this.current.Children[this.current.Cursor++];
                name = section.Name;
            }
            else
            {
                section = this.current.Find(name) ?? new Section(name, this.current);
            }

            section.Cursor = 0;
            this.current = section;
            return 0;
        }

        /// <inheritdoc/>
        public int NewSection(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return 1;
            }

            Section section = this.current.Find(name);
            if (section == null)
            {
                section = new Section(name, this.current);
            }
            else
            {
                section.Values.Clear();
                section.Children.Clear();
                section.Version = 0;
            }

            section.Materialize();
            section.Cursor = 0;
            this.current = section;
            return 0;
        }

        /// <inheritdoc/>
        public int CloseSection()
        {
            if (this.current.Parent == null)
            {
                return 1;
            }

            this.current = this.current.Parent;
            return 0;
        }

        /// <inheritdoc/>
        public int DeleteSection(string name)
        {
            Section section = this.current.Find(name);
            if (section == null)
            {
                return 1;
            }

            int index = this.current.Children.IndexOf(section);
            this.current.Children.RemoveAt(index);
            section.Exists = false;
            if (index < this.current.Cursor)
            {
                this.current.Cursor--;
            }

            return 0;
        }

        /// <inheritdoc/>
        public int GetSubsection(ref string name)
        {
            if (this.current.Cursor >= this.current.Children.Count)
            {
                name = string.Empty;
                return 1;
            }

            name = this.current.Children[this.current.Cursor++].Name;
            return 0;
        }

        /// <inheritdoc/>
        public int ReadData(ref string name, out object value)
        {
            if (name != null && this.current.Values.TryGetValue(name, out value))
            {
                return 0;
            }

            value = null;
            return 1;
        }

        /// <inheritdoc/>
        public int WriteData(string name, object value)
        {
            if (string.IsNullOrEmpty(name))
            {
                return 1;
            }

            this.current.Values[name] = value;
            this.current.Materialize();
            return 0;
        }

        private static XElement WriteSection(Section section)
        {
            XElement element = new XElement("Section", new XAttribute("Name", section.Name), new XAttribute("Version", section.Version));
            foreach (KeyValuePair<string, object> pair in section.Values)
            {
                XElement value = new XElement("Value", new XAttribute("Name", pair.Key));
                if (pair.Value is byte[] bytes)
                {
                    value.Add(new XAttribute("Type", "Bytes"), Convert.ToBase64String(bytes));
                }
                else if (pair.Value is IConvertible convertible)
                {
                    value.Add(new XAttribute("Type", convertible.GetTypeCode().ToString()), convertible.ToString(CultureInfo.InvariantCulture));
                }
                else if (pair.Value != null)
                {
                    throw new NotSupportedException("A value of type " + pair.Value.GetType() + " cannot be stored in a section stream.");
                }

                element.Add(value);
            }

            foreach (Section child in section.Children)
            {
                element.Add(WriteSection(child));
            }

            return element;
        }

        private static void ReadSection(XElement element, Section section)
        {
            section.Version = (int?)element.Attribute("Version") ?? 0;
            foreach (XElement child in element.Elements())
            {
                string name = (string)child.Attribute("Name") ?? string.Empty;
                if (child.Name == "Value")
                {
                    string type = (string)child.Attribute("Type");
                    object value = null;
                    if (type == "Bytes")
                    {
                        value = Convert.FromBase64String(child.Value);
                    }
                    else if (type != null)
                    {
                        value = Convert.ChangeType(child.Value, (TypeCode)Enum.Parse(typeof(TypeCode), type), CultureInfo.InvariantCulture);
                    }

                    section.Values[name] = value;
                }
                else if (child.Name == "Section")
                {
                    Section subsection = new Section(name, section);
                    subsection.Materialize();
                    ReadSection(child, subsection);
                }
            }
        }

        /// <summary>
        /// A section: named values, a version and subsections.
        /// </summary>
        private sealed class Section
        {
            public Section(string name, Section parent)
            {
                this.Name = name;
                this.Parent = parent;
            }

            public string Name { get; }

            public Section Parent { get; }

            public bool Exists { get; set; }

            public int Version { get; set; }

            public int Cursor { get; set; }

            public Dictionary<string, object> Values { get; } = new Dictionary<string, object>();

            public List<Section> Children { get; } = new List<Section>();

            public Section Find(string name)
            {
                return this.Children.FirstOrDefault(c => string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase));
            }

            /// <summary>Makes the section (and its parents) exist: something was written into it.</summary>
            public void Materialize()
            {
                if (!this.Exists)
                {
                    this.Exists = true;
                    this.Parent.Materialize();
                    this.Parent.Children.Add(this);
                }
            }
        }
    }
}
