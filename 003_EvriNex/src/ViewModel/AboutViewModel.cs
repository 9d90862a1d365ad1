namespace EvriNex.ViewModel
{
    class AboutViewModel
    {
        public AboutViewModel()
        {
        }
    }
}
