// Shared set-up: each test plays a fresh session of the example, the way the example loads the mod.
using System.IO;
using Example;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public abstract class Harness
    {
        protected readonly StringWriter output = new StringWriter();
        protected readonly Session session;

        protected Harness(float difficulty = 1f)
        {
            session = new Session(output);
            session.Start(difficulty);
        }

        protected string Play(params string[] commands)
        {
            int from = output.GetStringBuilder().Length;
            foreach (var c in commands) session.Do(c);
            return output.ToString().Substring(from);
        }
    }
}
