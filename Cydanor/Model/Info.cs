/*
 * Represents one titled info entry of a track, kept as an SQLite row and filled from JSON, and
 * works out its image source by preferring a local file and otherwise building a server URL at 480
 * by 270.
 */
using Cydanor.Helpers;
using Newtonsoft.Json;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace Cydanor.Model
{

    public class Info
    {
        /// <summary>
        /// Never read from or written to JSON; SQLite assigns it on insert through AutoIncrement.
        /// </summary>
        [JsonIgnore]
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        /// <summary>
        /// Must equal the parent Track.Referencia so that Track.Infos can load this row.
        /// </summary>
        [ForeignKey(typeof(Track))]
        public string TrackId { get; set; }
        [JsonProperty(PropertyName = "Titulo")]
        public string Titulo { get; set; }
        [JsonProperty(PropertyName = "Imagem")]
        public string Imagem { get; set; }
        /// <summary>
        /// Shared by all instances; width and height are each written twice into ImagemURL.
        /// </summary>
        public static readonly int img_width = 480, img_height = 270;

        /// <summary>
        /// Computed only: Imagem "b.jpg" gives basePath +
        /// "imagegen/client/files/b.jpg/480x270/2/480x270", and a null or empty Imagem gives an
        /// empty string.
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
        /// Returns the local path when that file exists, else the remote URL, so the image still
        /// shows before it has been downloaded.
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
