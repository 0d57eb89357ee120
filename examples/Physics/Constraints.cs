static partial class Program
{
    static void RunConstraints() { }
}
