/*
 * Shows a full-screen, swipeable gallery of pictures as a modal page, starting at a given index,
 * with a close icon and pinch-to-zoom on each image. The carousel's template selector hands out
 * ImageSlider2 views, each bound to one picture's full-size URL. Tapping an image, tapping the
 * close icon or pressing back pops the modal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CarouselView.FormsPlugin.Abstractions;
using Xamarin.Forms;

namespace fenveVan.Pages
{
	class PicturePage : ContentPage
	{
		public PicturePage(IList<Models.PictureModel> pictures, int position)
		{
			Xamarin.Forms.StackLayout rootStack = new Xamarin.Forms.StackLayout();
			var gridLayout = new Xamarin.Forms.Grid();
			// This is a single row sized to the screen height. Both children go into row 0, column
			// 0, so the close icon overlays the carousel.
			gridLayout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(IniProperties.screenHeigth) });

			CarouselViewControl carouselView = new CarouselViewControl()
			{
				ItemsSource = pictures,
				ItemTemplate = new CarouselDataTemplate2(),
				ShowIndicators = false,
				Position = position
			};

			gridLayout.Children.Add(carouselView);

			var closeButton = new FFImageLoading.Forms.CachedImage
			{
				CacheDuration = System.TimeSpan.FromDays(30)
			};

			closeButton.Source = "exit.png";
			closeButton.HeightRequest = 20;
			closeButton.WidthRequest = 20;
			closeButton.HorizontalOptions = LayoutOptions.EndAndExpand;
			closeButton.VerticalOptions = LayoutOptions.StartAndExpand;
			closeButton.Margin = 20;
			TapGestureRecognizer tgrClose = new TapGestureRecognizer();
			tgrClose.Tapped += (s, e) =>
			{
				Navigation.PopModalAsync();
			};
			closeButton.GestureRecognizers.Add(tgrClose);
			gridLayout.Children.Add(closeButton);

			rootStack.Children.Add(gridLayout);
			this.Content = rootStack;
		}

		protected override bool OnBackButtonPressed()
		{
			// Pops without animation and returns true so the default back handling doesn't also
			// run.
			Navigation.PopModalAsync(false);
			return true;
		}
	}

	class ImageSlider2 : ContentView
	{
		/// <summary>
		/// currentScale accumulates across pinch updates. xOffset and yOffset keep the translation
		/// reached when the last pinch ended, so the next pinch starts from there.
		/// </summary>
		double currentScale = 1;
		double startScale = 1;
		double xOffset = 0;
		double yOffset = 0;

		public ImageSlider2()
		{
			var image = new FFImageLoading.Forms.CachedImage
			{
				CacheDuration = System.TimeSpan.FromDays(30),
				RetryCount = 0
			};
			image.SetBinding(FFImageLoading.Forms.CachedImage.SourceProperty, "FullSizeImageUrl");
			image.Aspect = Aspect.AspectFit;

			var tgr = new TapGestureRecognizer();
			tgr.Tapped += (s, e) => Tgr_Tapped(s, e);

			var pgr = new PinchGestureRecognizer();
			pgr.PinchUpdated += Pgr_PinchUpdated;

			GestureRecognizers.Add(tgr);
			GestureRecognizers.Add(pgr);

			Content = image;
		}

		void Tgr_Tapped(object sender, EventArgs e)
		{
			Navigation.PopModalAsync(false);
		}

		void Pgr_PinchUpdated(object sender, PinchGestureUpdatedEventArgs e)
		{
			if (e.Status == GestureStatus.Started)
			{
				startScale = Content.Scale;
				// With the anchor at the top-left corner, the translation computed below alone
				// decides which point stays under the fingers.
				Content.AnchorX = 0;
				Content.AnchorY = 0;
			}

			if (e.Status == GestureStatus.Running)
			{
				// Each update adds its change weighted by the start scale, so starting at 1 with
				// e.Scale 1.1 gives 1.1. The floor of 1 stops the image shrinking below its fitted
				// size.
				currentScale += (e.Scale - 1) * startScale;
				currentScale = Math.Max(1, currentScale);

				double renderedX = Content.X + xOffset;
				double deltaX = renderedX / Width;
				double deltaWidth = Width / (Content.Width * startScale);
				// Converts the pinch origin into a fraction of the content's size, allowing for
				// where the content currently sits.
				double originX = (e.ScaleOrigin.X - deltaX) * deltaWidth;

				double renderedY = Content.Y + yOffset;
				double deltaY = renderedY / Height;
				double deltaHeight = Height / (Content.Height * startScale);
				double originY = (e.ScaleOrigin.Y - deltaY) * deltaHeight;

				double targetX = xOffset - (originX * Content.Width) * (currentScale - startScale);
				double targetY = yOffset - (originY * Content.Height) * (currentScale - startScale);

				// Keeps the scaled image covering the view. With a content Width of 300 and scale
				// 2, TranslationX stays between -300 and 0.
				Content.TranslationX = targetX.Clamp(-Content.Width * (currentScale - 1), 0);
				Content.TranslationY = targetY.Clamp(-Content.Height * (currentScale - 1), 0);

				Content.Scale = currentScale;
			}

			if (e.Status == GestureStatus.Completed)
			{
				xOffset = Content.TranslationX;
				yOffset = Content.TranslationY;
			}
		}
	}

	public static class DoubleExtensions
	{
		public static double Clamp(this double self, double min, double max)
		{
			// Raises self to min first, then caps it at max, so 5.Clamp(0, 3) is 3 and 2.Clamp(4,
			// 1) is 1.
			return Math.Min(max, Math.Max(self, min));
		}
	}

	class CarouselDataTemplate2 : DataTemplateSelector
	{
		readonly DataTemplate templateOne;

		public CarouselDataTemplate2()
		{
			templateOne = new DataTemplate(typeof(ImageSlider2));
		}

		/// <summary>
		/// Every picture gets the one ImageSlider2 template created in the constructor.
		/// </summary>
		protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
		{
			return templateOne;
		}
	}
}
