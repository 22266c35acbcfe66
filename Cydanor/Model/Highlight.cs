/*
 * Represents one titled image attached to a track, stored as an SQLite row and read from JSON, and
 * resolves where that image loads from: a local file when the file manager has it, otherwise a
 * server URL sized 30 by 30.
 */
using Cydanor.Helpers;
using Newtonsoft.Json;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace Cydanor.Model
{
    public class Highlight
    {
        /// <summary>
        /// Excluded from JSON so the value comes from the database's AutoIncrement on insert, not
        /// from the server payload.
        /// </summary>
        [JsonIgnore]
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        /// <summary>
        /// Holds the owning Track's Referencia, its string primary key, which is how
        /// Track.Highlights finds these rows.
        /// </summary>
        [ForeignKey(typeof(Track))]
        public string TrackId { get; set; }
        [JsonProperty(PropertyName = "Titulo")]
        public string Titulo { get; set; }
        [JsonProperty(PropertyName = "Imagem")]
        public string Imagem { get; set; }
        /// <summary>
        /// Static, so every highlight uses the same size, and each number appears twice in the URL.
        /// </summary>
        public static readonly int img_width = 30, img_height = 30;

        /// <summary>
        /// Not stored or serialized; for Imagem "a.png" it yields basePath +
        /// "imagegen/client/files/a.png/30x30/2/30x30".
        /// </summary>
        [JsonIgnore, Ignore]
        public string ImagemURL
        {
            get
            {
                if (string.IsNullOrEmpty(Imagem))
                {
                    return string.Empty;
                }

                return WebApiHttpClient.basePath + "imagegen/client/files/" + Imagem + "/" + img_width + "x" + img_height + "/2/" + img_width + "x" + img_height;
            }
        }

        /// <summary>
        /// An empty Imagem returns empty before the file manager is touched; a missing local file
        /// falls back to ImagemURL.
        /// </summary>
        [JsonIgnore, Ignore]
        public string ImagemSource
        {
            get
            {
                if (string.IsNullOrEmpty(Imagem))
                {
                    return string.Empty;
                }

                var file = App.FileManager.GetPath(Imagem);
                if (!App.FileManager.FileExists(file))
                {
                    return ImagemURL;
                }
                return file;
            }
        }
    }

}
