static partial class Program
{
    static void RunAreas() { }
}
