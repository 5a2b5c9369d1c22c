namespace PartyMix.Helper
{
    public static class ImageEx
    {
        public static System.Drawing.Image ImageFromWeb(Uri uri)
        {
            using var client = new HttpClient();
            // GDI+ reads the stream lazily, so it stays open for the image's lifetime
            return System.Drawing.Image.FromStream(new MemoryStream(client.GetByteArrayAsync(uri).Result));
        }
    }
}
