/*
 * Describes one route: it is filled from JSON keys written in Portuguese, saved in SQLite under
 * its Referencia, and owns lists of Highlight and Info rows that point back at it through TrackId.
 * Computed properties, neither stored nor serialized, give the thumbnail source, which is a local
 * file when present or else an 80 by 80 server URL, and the remote and local locations of its KML
 * file.
 */
using Cydanor.Helpers;
using Newtonsoft.Json;
using SQLite;
using SQLiteNetExtensions.Attributes;
using System;
using System.Collections.Generic;

namespace Cydanor.Model
{
    public class Track
    {
        [JsonProperty(PropertyName = "Nome")]
        public string Nome { get; set; }

        /// <summary>
        /// Serves as both the JSON key and the table's primary key, so the child rows' TrackId
        /// values must match it exactly.
        /// </summary>
        [JsonProperty(PropertyName = "Referencia"), PrimaryKey]
        public string Referencia { get; set; }

        [JsonProperty(PropertyName = "Thumbnail")]
        public string Thumbnail { get; set; }

        [JsonProperty(PropertyName = "KML")]
        public string KML { get; set; }

        /// <summary>
        /// The JSON key contains an accented letter that the C# name drops, so this attribute is
        /// what makes the payload field land here.
        /// </summary>
        [JsonProperty(PropertyName = "Distância")]
        public string Distancia { get; set; }


        [JsonProperty(PropertyName = "Estilo")]
        public string Estilo { get; set; }
        [JsonProperty(PropertyName = "Nível")]
        public string Nivel { get; set; }
        /// <summary>
        /// Maps the multi-word JSON key "Tipo de Bicicleta" onto a short property name.
        /// </summary>
        [JsonProperty(PropertyName = "Tipo de Bicicleta")]
        public string Tipo { get; set; }
        [JsonProperty(PropertyName = "Altimetria")]
        public string Altimetria { get; set; }
        /// <summary>
        /// Filled through the TrackId foreign key on Highlight when the track is read together with
        /// its children; a plain table read leaves it unset.
        /// </summary>
        [JsonProperty(PropertyName = "Highlights"), OneToMany]
        public List<Highlight> Highlights{ get; set; }
        [JsonProperty(PropertyName = "Infos"), OneToMany]
        public List<Info> Infos { get; set; }
        [JsonProperty(PropertyName = "Detalhes")]
        public string Detalhes { get; set; }
        /// <summary>
        /// Nullable, so a payload without Expire leaves it null rather than at DateTime.MinValue.
        /// </summary>
        [JsonProperty(PropertyName = "Expire")]
        public DateTime? Expire { get; set; }
        [JsonProperty(PropertyName = "Localidade")]
        public string Localidade { get; set; }
        public static readonly int img_width = 80, img_height = 80;

        [JsonIgnore, Ignore]
        public string ThumbnailURL
        {
            get
            {
                if (String.IsNullOrEmpty(Thumbnail))
                {
                    return string.Empty;
                }

                return WebApiHttpClient.basePath + "imagegen/client/files/" + Thumbnail + "/" + img_width + "x" + img_height + "/2/" + img_width + "x" + img_height;
            }
        }

        /// <summary>
        /// With Thumbnail "t.jpg" it returns GetPath("t.jpg") when that file exists, otherwise
        /// basePath + "imagegen/client/files/t.jpg/80x80/2/80x80".
        /// </summary>
        [JsonIgnore, Ignore]
        public string ThumbnailSource
        {
            get
            {
                if (String.IsNullOrEmpty(Thumbnail))
                {
                    return string.Empty;
                }

                var file = App.FileManager.GetPath(Thumbnail);
                if (!App.FileManager.FileExists(file))
                {
                    return ThumbnailURL;
                }
                return file;
            }
        }

        /// <summary>
        /// Has no empty check: a null KML concatenates as an empty string and yields just
        /// baseFiles.
        /// </summary>
        [JsonIgnore, Ignore]
        public string KMLUrl
        {
            get { return WebApiHttpClient.baseFiles + KML; }
        }

        /// <summary>
        /// Passes the full URL to GetPath instead of the bare KML name, which differs from the
        /// thumbnail lookup, so any stored KML copy must be saved under GetPath(KMLUrl) for this
        /// path to find it.
        /// </summary>
        [JsonIgnore, Ignore]
        public string KMLPath
        {
            get { return App.FileManager.GetPath(KMLUrl); }
        }
    }
}
