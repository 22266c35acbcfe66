/*
 * Shows the details of a track passed to the constructor: its name as an upper-case title, its
 * Detalhes text rendered as HTML inside a scroll view, and its Infos as a list of TrackInfoCell
 * rows, with a back button underneath. GetLayout only builds the controls and stores them in
 * fields; OnAppearing fills them from the track. OnAppearing dereferences those fields, so
 * GetLayout must have run before the page first appears.
 */
using Cydanor.CustomRenderer;
using Cydanor.Helpers;
using Cydanor.Model;
using Cydanor.Views;
using Plugin.HtmlLabel;
using System;
using Xamarin.Forms;

namespace Cydanor.Pages
{
    public class MoreInfoPage : _GenericPage
    {
        /// <summary>
        /// Set once in the constructor and read again on every appearance.
        /// </summary>
        Track m_track;

        Label lbl_titulo;
        Label detalhe;
        ListView more_info_list;

        /// <summary>
        /// Returning true asks the base page to show its header, unlike the password recovery page.
        /// </summary>
        protected override bool HasHeader
        {
            get
            {
                return true;
            }
        }

        public MoreInfoPage(Track track)
        {
            m_track = track;
        }

        public override Layout GetLayout()
        {

            lbl_titulo = new CustomLabel
            {
                Tipo = CustomLabel.Tipo_Label.Bold,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Start,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(0, 10),
            };

            // HtmlLabel renders Detalhes as markup instead of showing the tags as literal text.
            detalhe = new HtmlLabel()
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                FontFamily = FontFactory.MediumFont,
                TextColor = ColorFactory.MediumGray,
                FontSize = 15,
            };

            // Only the detail text scrolls; the title and the back button stay where they are.
            var sv = new ScrollView
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Start,
                Content = detalhe
            };

            // HasUnevenRows lets each TrackInfoCell size itself to its content, for example an
            // info entry with a tall 480 by 270 image.
            more_info_list = new ListView
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.StartAndExpand,
                ItemTemplate = new DataTemplate(typeof(TrackInfoCell)),
                HasUnevenRows = true
            };

            var more_info = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.StartAndExpand,
                Children = {
                    sv,
                    more_info_list
                }
            };

            var btnBack = new CustomButton
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.End,
                Text = AppResources.Back,
            };

            // PopAsync is started without being awaited, so the handler returns at once.
            btnBack.Clicked += (s, e) =>
            {
                Navigation.PopAsync();
            };

            return new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children = {
                    lbl_titulo,
                    more_info,
                    btnBack
                }
            };

        }

        /// <summary>
        /// Runs on every appearance, so returning to this page refills the controls from m_track.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            detalhe.Text = m_track.Detalhes;
            // Nome is used without a null check, so a track without a name would throw here.
            lbl_titulo.Text = m_track.Nome.ToUpper();
            more_info_list.ItemsSource = m_track.Infos;
        }
    }
}
