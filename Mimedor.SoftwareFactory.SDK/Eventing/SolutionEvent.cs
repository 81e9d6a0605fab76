namespace Mimedor.Eventing;

public class SolutionEvent
{
}
