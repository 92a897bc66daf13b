namespace Draw2Me
{
    /// <summary>
    /// The model that the main page binds to; the pages build their lists themselves, so loading only marks it loaded.
    /// </summary>
    public class MainViewModel
    {
        public bool IsDataLoaded { get; private set; }

        public void LoadData()
        {
            IsDataLoaded = true;
        }
    }
}
