/*
 * Builds two list-item templates for Xamarin.Forms lists. TrackCell creates its whole view tree
 * once in the constructor. Each time its binding context changes, it copies a Model.Track into
 * those views, hides rows whose value is empty, picks the action icon by asking App.Database
 * whether the track's reference is stored, and colors the level text by matching it against
 * localized level strings. TrackInfoCell follows the same pattern for a Model.Info, showing an
 * image above a title. The constructors must run before any binding, because
 * OnBindingContextChanged writes into views that the constructors create.
 */
using System;
using Xamarin.Forms;

namespace Cydanor.Views
{
    
    /// <summary>
    /// view cell is a template for the cells list item.	
    /// </summary>
    public class TrackCell : global::Xamarin.Forms.ViewCell
    {
        /// <summary>
        /// Size request, in both directions, for the img_loadmap icon at the right end of the cell.
        /// </summary>
        static readonly int iwidth = 50;
        static readonly int iheight = 50;

        /// <summary>
        /// Value labels that are rewritten on every binding. Their fixed caption labels are locals
        /// in the constructor.
        /// </summary>
        global::Xamarin.Forms.Label nome;
        global::Xamarin.Forms.Label distancia;
        global::Xamarin.Forms.Label altimetria;
        global::Xamarin.Forms.Label tipo_bicicleta;
        global::Xamarin.Forms.Label nivel;
        global::Xamarin.Forms.Image thumbnail;
        global::Xamarin.Forms.Image img_loadmap;

        /// <summary>
        /// Each row pairs a caption with its value label, so one IsVisible switch hides both.
        /// </summary>
        global::Xamarin.Forms.StackLayout sl_distancia;
        global::Xamarin.Forms.StackLayout sl_altimetria;
        global::Xamarin.Forms.StackLayout sl_tipo_bicicleta;
        global::Xamarin.Forms.StackLayout sl_nivel;


        /// <summary>
        /// Recomputed from the database on every binding and used only to choose the icon.
        /// </summary>
        bool downloaded = false;

        Model.Track m_track;

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            if (this.BindingContext != null)
            {
                // The binding context must be a Model.Track. Any other type makes the cast yield
                // null, and the next line then throws NullReferenceException.
                m_track = this.BindingContext as Model.Track;
                // This runs a database lookup on each binding, not once per cell.
                downloaded = App.Database.TrackExists(m_track.Referencia);

                // A null Nome would throw here, because ToUpper is called on it directly.
                nome.Text = m_track.Nome.ToUpper();
                distancia.Text = m_track.Distancia;
                // Null or empty values hide the whole row. For example, a track with Distancia ""
                // and the other three values set shows the name and three rows.
                sl_distancia.IsVisible = !string.IsNullOrEmpty(m_track.Distancia);
                altimetria.Text = m_track.Altimetria;
                sl_altimetria.IsVisible = !string.IsNullOrEmpty(m_track.Altimetria);
                tipo_bicicleta.Text = m_track.Tipo;
                sl_tipo_bicicleta.IsVisible = !string.IsNullOrEmpty(m_track.Tipo);
                nivel.Text = m_track.Nivel;
                sl_nivel.IsVisible = !string.IsNullOrEmpty(m_track.Nivel);
                thumbnail.Source = m_track.ThumbnailSource;
                // A stored track shows go.png, and any other track shows download.png.
                img_loadmap.Source = downloaded ? "go.png" : "download.png";

                // The level is matched by exact text against the current AppResources strings. Any
                // value that matches none of them, including null, falls through to DarkGray.
                // Every branch assigns TextColor, so a color from an earlier binding never carries
                // over.
                if (m_track.Nivel == AppResources.Nivel_MuitoDificil)
                {
                    nivel.TextColor = Helpers.ColorFactory.Nivel_MuitoDificil;
                }
                else if (m_track.Nivel == AppResources.Nivel_Dificil)
                {
                    nivel.TextColor = Helpers.ColorFactory.Nivel_Dificil;
                }
                else if (m_track.Nivel == AppResources.Nivel_Intermedio)
                {
                    nivel.TextColor = Helpers.ColorFactory.Nivel_Intermedio;
                }
                else if (m_track.Nivel == AppResources.Nivel_Facil)
                {
                    nivel.TextColor = Helpers.ColorFactory.Nivel_Facil;
                }
                else
                {
                    nivel.TextColor = Helpers.ColorFactory.DarkGray;
                }

            }
        }

        /// <summary>
        /// The layout is horizontal: framed thumbnail, then the text column, then the icon.
        /// </summary>
        public TrackCell()
        {
            //instantiate each of our views
            thumbnail = new Image() { HorizontalOptions = LayoutOptions.Fill, VerticalOptions = LayoutOptions.Fill };
            // EndAndExpand takes the leftover width in the horizontal wrapper and pushes the icon
            // to the right edge.
            img_loadmap = new Image() { WidthRequest = iwidth, HeightRequest = iheight, HorizontalOptions = LayoutOptions.EndAndExpand };

            // Minimum and requested sizes are both Track.img_width by img_height, so the frame
            // keeps that size, and the thumbnail fills it inside a padding of 5.
            var coverImageHolder = new Frame
            {
                MinimumWidthRequest = Model.Track.img_width,
                MinimumHeightRequest = Model.Track.img_height,
                WidthRequest = Model.Track.img_width,
                HeightRequest = Model.Track.img_height,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(10, 10, 10, 10),
                Padding = 5,
                Content = thumbnail
            };

            // The name label uses the bold style and sits at the top of the text column.
            nome = new CustomRenderer.CustomLabel() { Tipo = CustomRenderer.CustomLabel.Tipo_Label.Bold, HorizontalOptions = LayoutOptions.Fill, VerticalOptions = LayoutOptions.Start, FontSize = 16, VerticalTextAlignment = TextAlignment.Center };
            distancia = new CustomRenderer.CustomLabel() { Tipo = CustomRenderer.CustomLabel.Tipo_Label.Regular, TextColor = Helpers.ColorFactory.DarkGray, FontSize = 13 };
            altimetria = new CustomRenderer.CustomLabel() { Tipo = CustomRenderer.CustomLabel.Tipo_Label.Regular, TextColor = Helpers.ColorFactory.DarkGray, FontSize = 13 };
            tipo_bicicleta = new CustomRenderer.CustomLabel() { Tipo = CustomRenderer.CustomLabel.Tipo_Label.Regular, TextColor = Helpers.ColorFactory.DarkGray, FontSize = 13 };
            nivel = new CustomRenderer.CustomLabel() { Tipo = CustomRenderer.CustomLabel.Tipo_Label.Regular, TextColor = Helpers.ColorFactory.DarkGray, FontSize = 13 };

            // The argument is a string, which takes no format specifier, so "{0:0}" adds nothing.
            // If AppResources.Distancia were "X", the caption would read "X:".
            var l_distancia = new CustomRenderer.CustomLabel() { Text = string.Format("{0:0}:", AppResources.Distancia), Tipo = CustomRenderer.CustomLabel.Tipo_Label.Regular, TextColor = Helpers.ColorFactory.MediumGray, FontSize = 13 };
            var l_altimetria = new CustomRenderer.CustomLabel() { Text = string.Format("{0:0}:", AppResources.Altimetria), Tipo = CustomRenderer.CustomLabel.Tipo_Label.Regular, TextColor = Helpers.ColorFactory.MediumGray, FontSize = 13 };
            var l_tipo_bicicleta = new CustomRenderer.CustomLabel() { Text = string.Format("{0:0}:", AppResources.Tipo), Tipo = CustomRenderer.CustomLabel.Tipo_Label.Regular, TextColor = Helpers.ColorFactory.MediumGray, FontSize = 13 };
            var l_nivel = new CustomRenderer.CustomLabel() { Text = string.Format("{0:0}:", AppResources.Nivel), Tipo = CustomRenderer.CustomLabel.Tipo_Label.Regular, TextColor = Helpers.ColorFactory.MediumGray, FontSize = 13 };

            // Each row is horizontal, with the caption first and the value label after it.
            sl_distancia = new StackLayout() { HorizontalOptions = LayoutOptions.Start, Orientation = StackOrientation.Horizontal, Children = { l_distancia, distancia } };
            sl_altimetria = new StackLayout() { HorizontalOptions = LayoutOptions.Start, Orientation = StackOrientation.Horizontal, Children = { l_altimetria, altimetria } };
            sl_tipo_bicicleta = new StackLayout() { HorizontalOptions = LayoutOptions.Start, Orientation = StackOrientation.Horizontal, Children = { l_tipo_bicicleta, tipo_bicicleta } };
            sl_nivel = new StackLayout() { HorizontalOptions = LayoutOptions.Start, Orientation = StackOrientation.Horizontal, Children = { l_nivel, nivel } };

            // Spacing 0 stacks the name and the four rows with no gap, and the column is centred
            // vertically next to the thumbnail.
            var frameLayout = new StackLayout()
            {
                VerticalOptions = LayoutOptions.Center,
                Orientation = StackOrientation.Vertical,
                Spacing = 0,
                Children = { nome, sl_distancia, sl_altimetria, sl_tipo_bicicleta, sl_nivel }
            };

            // The extra bottom margin of 5 applies on iOS only.
            if (Device.RuntimePlatform == Device.iOS)
                frameLayout.Margin = new Thickness(0, 0, 0, 5);

            //holds our other views
            var cellWrapper = new StackLayout
            {
                Margin = new Thickness(5, 5, 5, 5),
                Orientation = StackOrientation.Horizontal,
                Children = {
                    coverImageHolder,
                    frameLayout,
                    img_loadmap
                }
            };
            
            View = cellWrapper;
        }
    }

    /// <summary>
    /// info cell is a template for the cells list item.	
    /// </summary>
    public class TrackInfoCell : global::Xamarin.Forms.ViewCell
    {
        /// <summary>
        /// Holds the Info currently bound to this cell, replaced on each binding.
        /// </summary>
        Model.Info m_info;

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // A null context leaves the previous image and title in place. A context that is not a
            // Model.Info makes m_info null, and the next line then throws.
            if (this.BindingContext != null)
            {
                m_info = this.BindingContext as Model.Info;

                image.Source = m_info.ImagemSource;
                lbl_text.Text = m_info.Titulo;
            }

        }


        global::Xamarin.Forms.Image image;
        global::Xamarin.Forms.Label lbl_text;


        /// <summary>
        /// Uses the default vertical StackLayout, with the image centred on top and the title label
        /// below it.
        /// </summary>
        public TrackInfoCell()
        {
            //instantiate each of our views
            image = new Image() { HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Start };

            lbl_text = new CustomRenderer.CustomLabel() { Tipo = CustomRenderer.CustomLabel.Tipo_Label.Regular, HorizontalOptions = LayoutOptions.StartAndExpand, VerticalOptions = LayoutOptions.End };
            
            var cellWrapper = new StackLayout
            {
                Children = {
                    image,
                    lbl_text
                }
            };

            View = cellWrapper;
        }
    }
}
