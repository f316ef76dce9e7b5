namespace Valsara.Advantage
{
    public class Sound
    {
    }
}
