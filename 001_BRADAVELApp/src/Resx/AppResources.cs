namespace BRADAVEL.App.Resx
{
    /// <summary>
    /// English texts of the resource library page.
    /// </summary>
    public static class AppResources
    {
        public static string Resources => "Resources";
        public static string MyFavourites => "My favourites";
    }
}
