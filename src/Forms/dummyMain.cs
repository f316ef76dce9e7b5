namespace Valsara.Advantage.Forms {
    // This class doesn't do anything.
    public class dummyMain {
    }
}
