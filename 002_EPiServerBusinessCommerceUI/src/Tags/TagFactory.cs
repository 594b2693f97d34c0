using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web.Hosting;
using System.Xml.Serialization;

namespace EPiServer.Business.Commerce.Tags
{
    /// <summary>
    /// A tag and the number of items that carry it.
    /// </summary>
    public class Tag
    {
        [XmlAttribute]
        public Guid Id { get; set; }

        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public int TagItemsCount { get; set; }
    }

    [XmlRoot("Tags")]
    public class TagCollection : List<Tag>
    {
    }

    /// <summary>
    /// Reads and writes the tags of the web application, kept in App_Data/Tags.xml.
    /// </summary>
    public class TagFactory
    {
        private static readonly TagFactory _instance = new TagFactory();

        private static readonly XmlSerializer _serializer = new XmlSerializer(typeof(TagCollection));

        public static TagFactory Instance
        {
            get { return _instance; }
        }

        private static string FileName
        {
            get { return HostingEnvironment.MapPath("~/App_Data/Tags.xml"); }
        }

        public TagCollection ListTags()
        {
            if (!File.Exists(FileName))
            {
                return new TagCollection();
            }
            using (var stream = File.OpenRead(FileName))
            {
                return (TagCollection)_serializer.Deserialize(stream);
            }
        }

        /// <summary>
        /// Returns the tag with the id, or null when there is none.
        /// </summary>
        public static Tag GetTag(Guid id)
        {
            return Instance.ListTags().FirstOrDefault(t => t.Id == id);
        }

        /// <summary>
        /// Stores the tag's name and count under its id.
        /// </summary>
        public void Update(Tag tag)
        {
            TagCollection tags = ListTags();
            tags[tags.FindIndex(t => t.Id == tag.Id)] = tag;
            Save(tags);
        }

        public void Delete(Guid id)
        {
            TagCollection tags = ListTags();
            tags.RemoveAll(t => t.Id == id);
            Save(tags);
        }

        private static void Save(TagCollection tags)
        {
            using (var stream = File.Create(FileName))
            {
                _serializer.Serialize(stream, tags);
            }
        }
    }
}
