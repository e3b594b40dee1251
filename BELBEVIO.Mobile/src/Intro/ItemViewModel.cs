using Xamarin.Forms;

namespace BELBEVIO.Intro
{
    /// <summary>
    /// One slide of the intro carousel.
    /// </summary>
    public class ItemViewModel
    {
        public string Title { get; set; }

        public string Description { get; set; }

        public string ImagePath { get; set; }

        public double ImageScale { get; set; }

        public Thickness Margin { get; set; }
    }
}
