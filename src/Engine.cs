/*
 * Contract with a start and a stop, each taking arguments and returning an int.
 */
namespace com.rallarex.working
{
    public interface Engine
    {
        int Start(string[] args);
        int Stop(string[] args);
    }
}
