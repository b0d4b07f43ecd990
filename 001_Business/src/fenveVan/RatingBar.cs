/*
 * Holds the state of a rating view in bindable properties, so each value can be set from XAML,
 * bindings, styles or code and read back through the matching CLR property: the current rating,
 * the maximum, a fill color and two image strings. The class only stores these values. It draws
 * nothing and does not keep Rating between 0 and MaxRating.
 */
using Xamarin.Forms;

namespace fenveVan
{
    public class RatingBar : View
    {
        #region Fields

        /// <summary>
        /// The defaults are Rating 0, MaxRating 5, FillColor Color.Default and both images null, so
        /// a new bar reads 0 of 5.
        /// </summary>
        public static readonly BindableProperty RatingProperty = BindableProperty.Create(nameof(Rating), typeof(int), typeof(RatingBar), 0);
        public static readonly BindableProperty MaxRatingProperty = BindableProperty.Create(nameof(MaxRating), typeof(int), typeof(RatingBar), 5);
        public static readonly BindableProperty FillColorProperty = BindableProperty.Create(nameof(FillColor), typeof(Color), typeof(RatingBar), Color.Default);
        public static readonly BindableProperty ImageProperty = BindableProperty.Create(nameof(Image), typeof(string), typeof(RatingBar), null);
        public static readonly BindableProperty FilledImageProperty = BindableProperty.Create(nameof(FilledImage), typeof(string), typeof(RatingBar), null);

        #endregion

        #region Properties

        public int Rating
        {
            // The cast relies on RatingProperty being created with type int. No validation
            // callback is given, so any int, including a negative value or one above MaxRating, is
            // stored as it is.
            get { return (int)GetValue(RatingProperty); }
            set { SetValue(RatingProperty, value); }
        }

        public int MaxRating
        {
            get { return (int)GetValue(MaxRatingProperty); }
            set { SetValue(MaxRatingProperty, value); }
        }

        public Color FillColor
        {
            get { return (Color)GetValue(FillColorProperty); }
            set { SetValue(FillColorProperty, value); }
        }

        public string Image
        {
            get { return (string)GetValue(ImageProperty); }
            set { SetValue(ImageProperty, value); }
        }

        public string FilledImage
        {
            get { return (string)GetValue(FilledImageProperty); }
            set { SetValue(FilledImageProperty, value); }
        }

        #endregion
    }
}
