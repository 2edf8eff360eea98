namespace BetterChests
{
    public class ChestPlugin
    {
        public int Rows = 4;
        public int Columns = 8;
        public bool Enabled { get; set; }

        public void Awake()
        {
            Resize(Rows);
        }

        public void Resize(int rows)
        {
            Rows = rows;
            Columns = rows * 2;
        }

        public void Sort(string order)
        {
            Rows = order.Length;
        }
    }

    public class ChestLabel
    {
        public string Text = "";
    }
}
