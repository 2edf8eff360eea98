namespace BetterChests
{
    public class ChestPlugin
    {
        public int Rows = 4;

        public void Awake()
        {
            Resize(Rows);
        }

        public void Resize(int rows)
        {
            Rows = rows;
        }

        public void OldSort()
        {
            Rows = 0;
        }
    }
}
