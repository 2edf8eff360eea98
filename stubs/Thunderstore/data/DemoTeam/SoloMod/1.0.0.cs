namespace SoloMod
{
    public class SoloPlugin
    {
        public void Awake()
        {
        }
    }
}
