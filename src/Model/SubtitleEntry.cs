namespace PartyMix.Model
{
    public class SubtitleEntry
    {
        public TimeSpan Start { get; set; }
        public TimeSpan End { get; set; }
        public string Text { get; set; }

        public SubtitleEntry() { }
    }
}
