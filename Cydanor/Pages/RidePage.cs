/*
 * Shows one track's details page with a map, a grid of highlights, a more-info button and the bike
 * type, style, level and distance. Each time the page appears, the labels are filled and
 * UpdateDownloadStatus checks the local database. If the track is stored, the map is shown, its
 * pins and route are read from the KML file, and the main button starts the tour. Otherwise the
 * main button downloads the track's images one at a time by polling, then the KML file, and
 * refreshes the status when the download reaches a final state. Starting and pausing a ride
 * toggles the compass, geolocation listening, position handlers and an optional one-minute
 * location upload, coordinated through focus, stopTimer and timerStopped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using Cydanor.CustomRenderer;
using Cydanor.Helpers;
using Cydanor.Model;
using HtmlAgilityPack;
using Plugin.Compass;
using Plugin.Compass.Abstractions;
using Plugin.Connectivity;
using Plugin.DownloadManager;
using Plugin.DownloadManager.Abstractions;
using Plugin.Geolocator;
using Plugin.HtmlLabel;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace Cydanor.Pages
{
	public  class RidePage : _GenericPage
	{
		/// <summary>
		/// The shown track. Its Referencia is the database key, KMLPath is the local KML file read
		/// by UpdateMap, and its image names are the download targets.
		/// </summary>
		private Track m_track;
		private CustomRenderer.CustomMap mapView;
		private CustomRenderer.CustomLabel downloadToViewMap;

		private CustomRenderer.CustomLabel tipo;
		private CustomRenderer.CustomLabel estilo;
		private CustomRenderer.CustomLabel nivel;
		private CustomRenderer.CustomLabel distancia;

		private CustomRenderer.CustomLabel tipoTitulo;
		private CustomRenderer.CustomLabel estiloTitulo;
		private CustomRenderer.CustomLabel nivelTitulo;
		private CustomRenderer.CustomLabel distanciaTitulo;

		private StackLayout sTipo, sEstilo, sNivel, sDistancia;

		private Grid info;
		private Grid gridHighlights;

		private CustomRenderer.CustomButton btn_Start;
		private CustomRenderer.CustomButton btn_MoreInfo;

		/// <summary>
		/// True between start() and pause(). StartRide reads it to decide which of the two to call.
		/// </summary>
		private bool
			focus = false;

		/// <summary>
		/// With longi and distance, this holds the route overview view that UpdateMap computes and
		/// pause() restores.
		/// </summary>
		private double
			lat;
		/// <summary>
		/// Radius in miles passed to Distance.FromMiles for the overview view.
		/// </summary>
		private double
			distance;
		private double
			longi;

		/// <summary>
		/// Miles per kilometre. UpdateMap multiplies the Haversine result by it before the value is
		/// used as miles.
		/// </summary>
		private const double
			miles = 0.62137;

		private  bool
			shareLocation = false;
		/// <summary>
		/// Set only by UpdateDownloadStatus. It decides whether the main button starts a ride or
		/// downloads the track.
		/// </summary>
		private bool
			downloaded;

		protected override bool HasHeader {
			get { return true; }
		}

		public RidePage (Track track)
		{
			this.m_track = track;
		}

		/// <summary>
		/// Every field used later by OnAppearing, start() and pause() is built here, so this has to
		/// run before the page appears.
		/// </summary>
		public override Layout GetLayout ()
		{
			// Layout of the map not downloaded
			mapView = new CustomMap {
				IsShowingUser = true,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				MinimumHeightRequest = 300,
				IsVisible = false
			};
			// Starts hidden, like the map. UpdateDownloadStatus makes exactly one of the two
			// visible.
			downloadToViewMap = new CustomLabel {
				Tipo = CustomLabel.Tipo_Label.Medium,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				BackgroundColor = Color.LightGray,
				MinimumHeightRequest = 300,
				HorizontalTextAlignment = TextAlignment.Center,
				VerticalTextAlignment = TextAlignment.Center,
				Text = AppResources.DownloadToViewMap,
				IsVisible = false
			};

			// Ride Information
			tipoTitulo = new CustomLabel {
				Tipo = CustomLabel.Tipo_Label.Bold,
				HorizontalTextAlignment = TextAlignment.Center,
				FontSize = 16,
				Text = AppResources.TipoBicicleta
			};
			// Left empty here and filled from the track in OnAppearing.
			tipo = new CustomLabel {
				Tipo = CustomLabel.Tipo_Label.Regular,
				HorizontalTextAlignment = TextAlignment.Center
			};
			sTipo = new StackLayout {
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				Spacing = 0,
				Children = { tipoTitulo, tipo }
			};
			estiloTitulo = new CustomLabel {
				Tipo = CustomLabel.Tipo_Label.Bold,
				HorizontalTextAlignment = TextAlignment.Center,
				FontSize = 16,
				Text = AppResources.Estilo
			};
			estilo = new CustomLabel {
				Tipo = CustomLabel.Tipo_Label.Regular,
				HorizontalTextAlignment = TextAlignment.Center
			};
			sEstilo = new StackLayout {
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				Spacing = 0,
				Children = { estiloTitulo, estilo }
			};
			nivelTitulo = new CustomLabel {
				Tipo = CustomLabel.Tipo_Label.Bold,
				HorizontalTextAlignment = TextAlignment.Center,
				FontSize = 16,
				Text = AppResources.Nivel
			};
			nivel = new CustomLabel {
				Tipo = CustomLabel.Tipo_Label.Regular,
				HorizontalTextAlignment = TextAlignment.Center
			};
			sNivel = new StackLayout {
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				Spacing = 0,
				Children = { nivelTitulo, nivel }
			};
			distanciaTitulo = new CustomLabel {
				Tipo = CustomLabel.Tipo_Label.Bold,
				HorizontalTextAlignment = TextAlignment.Center,
				FontSize = 16,
				Text = AppResources.Distancia
			};
			distancia = new CustomLabel {
				Tipo = CustomLabel.Tipo_Label.Regular,
				HorizontalTextAlignment = TextAlignment.Center
			};
			sDistancia = new StackLayout {
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				Spacing = 0,
				Children = { distanciaTitulo, distancia }
			};


			BoxView
				boxSep = new BoxView {
				HorizontalOptions = LayoutOptions.Fill,
				VerticalOptions = LayoutOptions.Center,
				HeightRequest = 1,
				BackgroundColor = ColorFactory.LightGray
			};

			// Filled by UpdateHighlights, one column per highlight.
			gridHighlights = new Grid {
				HorizontalOptions = LayoutOptions.Fill,
				VerticalOptions = LayoutOptions.End
			};

			btn_MoreInfo = new CustomButton {
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Text = AppResources.TapToMoreInfo,
				BackgroundColor = ColorFactory.MainRed,
				TextColor = ColorFactory.White,
			};

			// Opens the details page for the same track. OnAppearing hides this button when there
			// is nothing to show.
			btn_MoreInfo.Clicked += async (s, e) => {
				await Navigation.PushAsync (new MoreInfoPage (m_track));
			};

			// Five equal rows: highlights, the more-info button, the separator, then a two-by-two
			// block of track facts.
			info = new Grid ();
			info.RowDefinitions.Add (new RowDefinition { Height = new GridLength (1, GridUnitType.Star) });
			info.RowDefinitions.Add (new RowDefinition { Height = new GridLength (1, GridUnitType.Star) });
			info.RowDefinitions.Add (new RowDefinition { Height = new GridLength (1, GridUnitType.Star) });
			info.RowDefinitions.Add (new RowDefinition { Height = new GridLength (1, GridUnitType.Star) });
			info.RowDefinitions.Add (new RowDefinition { Height = new GridLength (1, GridUnitType.Star) });
			// The four-number overload takes left, right, top and bottom, so this spans columns 0
			// and 1 of row 0.
			info.Children.Add (gridHighlights, 0, 2, 0, 1);
			info.Children.Add (btn_MoreInfo, 0, 2, 1, 2);
			info.Children.Add (boxSep, 0, 2, 2, 3);
			// The two-number overload takes column and row. This places type at column 0, row 3.
			info.Children.Add (sTipo, 0, 3);
			info.Children.Add (sEstilo, 1, 3);
			info.Children.Add (sNivel, 0, 4);
			info.Children.Add (sDistancia, 1, 4);
			// start() hides this grid during a ride and pause() shows it again.
			info.IsVisible = true;

			// Total Layout
			StackLayout
				total = new StackLayout {
				HorizontalOptions = LayoutOptions.Fill,
				VerticalOptions = LayoutOptions.Fill,
				Children =
				{ downloadToViewMap,
					mapView,
					info
				}
			};

			ScrollView
				sv = new ScrollView {
					HorizontalOptions = LayoutOptions.Fill,
					VerticalOptions = LayoutOptions.FillAndExpand,
					Content = total
				};

			return new StackLayout {
				HorizontalOptions = LayoutOptions.Fill,
				VerticalOptions = LayoutOptions.FillAndExpand,
				Children = {
					sv,
					GetButtonsLayout ()
				}
			};
		}

		private StackLayout GetButtonsLayout ()
		{
			// Back Button
			var btnBack = new CustomButton {
				HorizontalOptions = LayoutOptions.Start,
				Text = "<",
				WidthRequest = 50
			};
			// Queues pause() on the main thread before popping the page, so the compass, position
			// handlers and location timer are released even when leaving mid-ride.
			btnBack.Clicked += async (s, e) => {
				Device.BeginInvokeOnMainThread (() => {
					pause ();
				});
				await Navigation.PopAsync ();
			};
			// Has no text here. UpdateDownloadStatus, start() and pause() set it to match what the
			// next click will do.
			btn_Start = new CustomButton {
				HorizontalOptions = LayoutOptions.FillAndExpand,
				BackgroundColor = ColorFactory.MainRed,
				TextColor = ColorFactory.White,

			};
			btn_Start.Clicked += Btn_Start_Clicked;

			return new StackLayout {
				Orientation = StackOrientation.Horizontal,
				HorizontalOptions = LayoutOptions.Fill,
				VerticalOptions = LayoutOptions.End,
				Spacing = 4,
				Children =
				{ btnBack,
					btn_Start
				}
			};
		}

		/// <summary>
		/// A single button does two jobs, chosen by the downloaded flag.
		/// </summary>
		private async void Btn_Start_Clicked (object sender, EventArgs e)
		{
			if (downloaded) {
				StartRide ();
			} else {
				await DownloadTrack ();
			}
		}

		protected override void OnAppearing ()
		{
			base.OnAppearing ();


			tipo.Text = m_track.Tipo;
			estilo.Text = m_track.Estilo;
			nivel.Text = m_track.Nivel;
			distancia.Text = m_track.Distancia;
			// Shown only when the track has a non-empty detail text or at least one info entry.
			btn_MoreInfo.IsVisible = !String.IsNullOrEmpty (m_track.Detalhes) || m_track.Infos.Count > 0;

			// Add images & titles to highlights grid
			UpdateHighlights ();

			// Runs last, so the map and button text reflect the database state on every return to
			// the page, including after a finished download.
			UpdateDownloadStatus ();
		}

		private void UpdateDownloadStatus ()
		{
			// For example, once a completed download has called SaveItem for this track, this
			// returns true and the map replaces the placeholder.
			downloaded = App.Database.TrackExists (m_track.Referencia);
			mapView.IsVisible = downloaded;
			downloadToViewMap.IsVisible = !downloaded;
			if (downloaded) {
				UpdateMap ();
				btn_Start.Text = AppResources.StartTour;
			} else {
				btn_Start.Text = AppResources.DownloadTrack;
			}
		}

		/// <summary>
		/// Rebuilds from scratch on each appearance. Column k advances per highlight, so three
		/// highlights occupy columns 0, 1 and 2 of row 0.
		/// </summary>
		private void UpdateHighlights ()
		{
			gridHighlights.Children.Clear ();
			int k = 0;
			foreach (Highlight h in m_track.Highlights) {

				var ihl = new Image {
					HorizontalOptions = LayoutOptions.Center,
					VerticalOptions = LayoutOptions.Center,
					WidthRequest = Highlight.img_width,
					HeightRequest = Highlight.img_height,
					Source = h.ImagemSource
				};

				// An HtmlLabel, so the title may carry markup. Its height is twice the icon
				// height.
				var l = new HtmlLabel {
					FontFamily = FontFactory.BoldFont,
					TextColor = ColorFactory.MainRed,
					FontSize = 15,
					Text = h.Titulo,
					VerticalTextAlignment = TextAlignment.Center,
					HeightRequest = 2 * Highlight.img_height,
				};
				var sl = new StackLayout {
					HorizontalOptions = LayoutOptions.Center,
					VerticalOptions = LayoutOptions.Center,
					Orientation = StackOrientation.Horizontal,
					Children =
					{ ihl,
						l
					}
				};
				gridHighlights.Children.Add (sl, k, 0);
				k++;
			}
		}

		public void UpdateMap ()
		{
			// Reads the KML file from local storage, so it relies on the track having been
			// downloaded.
			XDocument xdoc_kml = XDocument.Load (m_track.KMLPath);

			// OnAppearing runs this again on every return to the page, so the pins and route of the
			// last run are cleared first.
			mapView.Pins.Clear ();
			mapView.RouteCoordinates.Clear ();

			// All elements are matched by LocalName, which ignores the KML namespace.
			IEnumerable<XElement> features = xdoc_kml.Root.Descendants ();

			foreach (var placemark in features.Where (d => d.Name.LocalName == "Placemark")) {
				var placemarkCoord = placemark.Descendants ();

				var pointElement = placemarkCoord.Where (d => d.Name.LocalName == "Point")
					.FirstOrDefault ();

				// Placemarks without a Point, such as the route's LineString, add no pin.
				if (pointElement != null) {

					var title = placemarkCoord.Where (d => d.Name.LocalName == "name").FirstOrDefault ()?.Value;
					var description = placemarkCoord.Where (d => d.Name.LocalName == "description").FirstOrDefault ()?.Value;
					// The description may contain HTML. HtmlAgilityPack reduces it to plain text
					// for the pin's address line.
					if (!String.IsNullOrEmpty (description)) {
						HtmlDocument doc = new HtmlDocument ();
						doc.LoadHtml (description);
						description = doc.DocumentNode.InnerText;
					}
					// KML writes a point as longitude,latitude[,altitude], so index 0 is
					// longitude. Invariant culture keeps the decimal point valid under any device
					// locale. For example, "-8.61,41.15,0" gives longi -8.61 and lat 41.15.
					var coord = pointElement.Descendants ().Where (d => d.Name.LocalName == "coordinates").FirstOrDefault ().Value.Split (',');
					double longi = Double.Parse (coord [0], System.Globalization.CultureInfo.InvariantCulture);
					double lat = Double.Parse (coord [1], System.Globalization.CultureInfo.InvariantCulture);
					mapView.Pins.Add (
						new Pin {
							Type = PinType.Generic,
							Position = new Position (lat, longi),
							Label = title,
							Address = description
						}
					);
				}
			}
			// The coordinates text is split on spaces, tabs and line breaks, so runs of whitespace
			// yield empty entries. Those are skipped below. Only the first LineString's coordinates are
			// drawn.
			String[] lines = features.Where (d => d.Name.LocalName == "LineString").Descendants ().Where (c => c.Name.LocalName == "coordinates").FirstOrDefault ().Value.Split (new[] { ' ', '\n', '\r', '\t' });
			// The first point seeds all four bounds, and later points only widen them.
			bool first = true;
			double minlat = 0;
			double maxlat = 0;
			double minlong = 0;
			double maxlong = 0;
			// Each non-empty entry is one longitude,latitude[,altitude] tuple.
			foreach (String l in lines) {
				if (l != "") {
					String[] coord = l.Split (',');
					double longi = Double.Parse (coord [0], System.Globalization.CultureInfo.InvariantCulture);
					double lat = Double.Parse (coord [1], System.Globalization.CultureInfo.InvariantCulture);

					if (first) {
						minlat = lat;
						maxlat = lat;
						minlong = longi;
						maxlong = longi;
						first = false;
					} else {
						if (lat < minlat) {
							minlat = lat;
						}
						if (lat > maxlat) {
							maxlat = lat;
						}
						if (longi < minlong) {
							minlong = longi;
						}
						if (longi > maxlong) {
							maxlong = longi;
						}
					}

					// Route points are drawn in file order.
					mapView.RouteCoordinates.Add (new Position (lat, longi));
				}
			}
			// Centre of the route's bounding box. For example, latitudes from 41.10 to 41.20 give
			// 41.15.
			lat = (minlat + maxlat) / 2;
			longi = (minlong + maxlong) / 2;
			// The corner-to-corner distance is converted to miles and scaled by 0.6, a little more
			// than half, to give a radius. For a diagonal of 10, that is 10 × 0.62137 × 0.6 ≈ 3.73
			// miles.
			distance = Haversine.calculate (minlat, minlong, maxlat, maxlong);
			distance = distance * miles;
			distance = distance * 0.6;
			mapView.MoveToRegion (MapSpan.FromCenterAndRadius (new Position (lat, longi), Distance.FromMiles (distance)));
		}

		/// <summary>
		/// A second click on the same button undoes the first.
		/// </summary>
		private void StartRide ()
		{
			// Start/Pause Ride
			if (focus) {
				pause ();
			} else {
				start ();
			}
		}

		/// <summary>
		/// The compass runs only between start() and pause(), and the map listens to it only during
		/// that time.
		/// </summary>
		private void start ()
		{
			// The compass runs only between start() and pause(), and so does the map's use of it.
			CrossCompass.Current.Start (SensorSpeed.Default);
			CrossCompass.Current.CompassChanged += mapView.NotifyCompassChanged;

			/// Comunicar a posição ao servidor.
			/// De 1 em 1 minuto.
			/// Não fica gravada nos dados.
			if (CrossConnectivity.Current.IsConnected) {
				// If the user agrees, stopTimer is cleared. A new one-minute timer is scheduled
				// only when timerStopped shows that none is pending. If a paused timer has not
				// ticked yet, it simply keeps running, because stopTimer is false again.
				Device.BeginInvokeOnMainThread (async () => {
					shareLocation = await this.DisplayAlert (AppResources.Aviso, AppResources.AvisoPartilhaLocalizacao, AppResources.Sim, AppResources.Nao);
					if (shareLocation) {
						stopTimer = false;
						if (timerStopped) {
							timerStopped = false;
							Device.StartTimer (TimeSpan.FromMinutes (1), SendLocation);
						}
					}
				});
			}

			// Starts listening on a background task, with updates at least 5 seconds and 10 metres
			// apart, and skips this if listening is already on.
			Task.Run (async () => {
				//Update position each 5s
				if (CrossGeolocator.Current.IsListening) {
					return;
				}

				await CrossGeolocator.Current.StartListeningAsync (TimeSpan.FromSeconds (5), 10);
			});

			// pause() removes both handlers, so each start adds them once.
			CrossGeolocator.Current.PositionChanged += OnPositionChanged;
			CrossGeolocator.Current.PositionError += OnPositionError;
			info.IsVisible = false;
			focus = true;
			btn_Start.Text = AppResources.Pausar;
		}

		/// <summary>
		/// During a ride, each fix recentres the map on the rider with a 0.1-mile radius.
		/// </summary>
		private void OnPositionChanged (object s, Plugin.Geolocator.Abstractions.PositionEventArgs e)
		{
			mapView.MoveToRegion (MapSpan.FromCenterAndRadius (new Position (e.Position.Latitude, e.Position.Longitude), Distance.FromMiles (0.1)));
		}

		/// <summary>
		/// Any position error only shows a generic alert. Listening and the handlers stay as they
		/// are.
		/// </summary>
		private async void OnPositionError (object s, Plugin.Geolocator.Abstractions.PositionErrorEventArgs e)
		{
			await this.DisplayAlert (AppResources.Erro, AppResources.OcorreuErro, AppResources.OK);
		}

		/// <summary>
		/// Setting stopTimer makes the next SendLocation tick end the timer rather than stopping it
		/// here. Listening is stopped on a background task. The map then returns to the route
		/// overview computed by UpdateMap.
		/// </summary>
		private void pause ()
		{
			stopTimer = true;
			CrossCompass.Current.CompassChanged -= mapView.NotifyCompassChanged;
			CrossCompass.Current.Stop ();
			CrossGeolocator.Current.PositionChanged -= OnPositionChanged;
			CrossGeolocator.Current.PositionError -= OnPositionError;
			info.IsVisible = true;
			focus = false;
			Task.Run (async () => {
				if (CrossGeolocator.Current.IsListening) {
					await CrossGeolocator.Current.StopListeningAsync ();
				}
			});
			btn_Start.Text = AppResources.StartTour;
			mapView.MoveToRegion (MapSpan.FromCenterAndRadius (new Position (lat, longi), Distance.FromMiles (distance)));
		}

		/// <summary>
		/// Read by SendLocation on each tick. It starts true, so no location is sent until the user
		/// agrees in start().
		/// </summary>
		private bool
			stopTimer = true;

		/// <summary>
		/// True when no location timer is scheduled. It keeps start() from running a second timer
		/// alongside one that is still ticking.
		/// </summary>
		private bool
			timerStopped = true;

		/// <summary>
		/// Device.StartTimer callback: returning false ends the timer and returning true keeps it.
		/// The position lookup and upload run in a task that is not awaited, so the tick returns at
		/// once.
		/// </summary>
		private bool SendLocation ()
		{
			if (stopTimer) {
				timerStopped = true;
				return false;
			}
			Task.Run (async () => {
				if (!CrossGeolocator.Current.IsGeolocationAvailable) {
					return;
				}
				await WebApiHttpClient.SendLocation (await CrossGeolocator.Current.GetPositionAsync ());
			});
			return true;
		}

		/// <summary>
		/// Does nothing unless the user confirms. IsBusy stays true until the KML download reaches
		/// a completed, canceled or failed status.
		/// </summary>
		private async Task DownloadTrack ()
		{
			if (!await this.DisplayAlert (AppResources.Aviso, AppResources.ConfirmaDownload, AppResources.Sim, AppResources.Nao)) {
				return;
			}

			ViewModel.IsBusy = true;

			// Each image finishes before the next one starts, and PathNameForDownloadedFile is
			// reassigned per file in DownloadImage.
			await DownloadImage (m_track.ThumbnailURL, m_track.Thumbnail);
			foreach (Highlight h in m_track.Highlights) {
				await DownloadImage (h.ImagemURL, h.Imagem);
			}
			foreach (Info i in m_track.Infos) {
				await DownloadImage (i.ImagemURL, i.Imagem);
			}

			// set path for download
			CrossDownloadManager.Current.PathNameForDownloadedFile = f => m_track.KMLPath;

			//create download
			var file = CrossDownloadManager.Current.CreateDownloadFile (m_track.KMLUrl);
			//start download
			CrossDownloadManager.Current.Start (file, true);
			// Only Status changes are handled, and non-final statuses return early without
			// clearing IsBusy.
			file.PropertyChanged += (s, e) => {
				if (!e.PropertyName.Equals ("Status")) {
					return;
				}
				string msg = "";
				switch ((s as IDownloadFile).Status) {
				case DownloadFileStatus.COMPLETED:
					msg = AppResources.DownloadTerminado;
					// Only a completed download records the track, which makes TrackExists true on
					// the next status check.
					App.Database.SaveItem (m_track); // insere caminho na base de dados
					break;
				case DownloadFileStatus.CANCELED:
					msg = AppResources.DownloadCancelado;
					break;
				case DownloadFileStatus.FAILED:
					msg = AppResources.DownloadFalhado;
					break;
				default:
					return;
				}

				ViewModel.IsBusy = false;
				// The alert and status refresh are posted to the main thread because they touch
				// the UI.
				Device.BeginInvokeOnMainThread (async () => {
					await this.DisplayAlert (AppResources.Aviso, msg, AppResources.OK);
					UpdateDownloadStatus ();
				});
			};
		}

		/// <summary>
		/// image_part is the local file name and falls back to the URL when null.
		/// App.FileManager.GetPath turns it into the save path.
		/// </summary>
		private async Task DownloadImage (string image_url, string image_part = null)
		{
			if (image_part == null) {
				image_part = image_url;
			}

			CrossDownloadManager.Current.PathNameForDownloadedFile = f => App.FileManager.GetPath (image_part);

			// Create a new download file
			var file = CrossDownloadManager.Current.CreateDownloadFile (image_url);
			//Wait until download finishes before moving to next file
			await DownloadFile (file);
		}

		/// <summary>
		/// Polls the status every 500 ms. For example, a download that finishes at 1.2 s is seen on
		/// the third check, at about 1.5 s.
		/// </summary>
		private async Task DownloadFile (IDownloadFile file)
		{
			//start download
			CrossDownloadManager.Current.Start (file, true);
			bool isDownloading = true;
			//Wait until download finishes before moving to next file
			//while downloading we have a "loop"
			while (isDownloading) {
				//We add a delay to not trigger to many events
				await Task.Delay (500);
				//We ask again to see if we are still downloading
				isDownloading = IsDownloading (file);
			}
		}

		/// <summary>
		///     Check the IDownloadFile status to see if we are still downloading
		/// </summary>
		/// <param name="file"> Download file object</param>
		/// <returns>if file is downloading</returns>
		private bool IsDownloading (IDownloadFile file)
		{
			// A null file counts as finished. PAUSED counts as still downloading, so the caller
			// keeps waiting, and any status not listed throws.
			if (file == null) return false;
			switch (file.Status) {
			case DownloadFileStatus.INITIALIZED:
			case DownloadFileStatus.PENDING:
			case DownloadFileStatus.RUNNING:
			case DownloadFileStatus.PAUSED:
				return true;
			case DownloadFileStatus.COMPLETED:
			case DownloadFileStatus.CANCELED:
			case DownloadFileStatus.FAILED:
				return false;
			default:
				throw new ArgumentOutOfRangeException ();
			}
		}
	}
}
