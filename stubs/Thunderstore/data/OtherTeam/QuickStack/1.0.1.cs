namespace QuickStack
{
    public class StackPlugin
    {
        public int Range = 10;

        public void Stack()
        {
            Range = 20;
        }
    }
}
