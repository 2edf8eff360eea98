namespace NoSource
{
    public class NoSourcePlugin
    {
        public void Awake()
        {
        }
    }
}
