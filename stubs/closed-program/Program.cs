// Stand-in for the program the tool closes: it serves that program's pipe, reads one line a
// connection and exits 0 a moment after the Close command ("2"), as that program takes a moment
// to shut down; any other line is ignored.
using System.IO;
using System.IO.Pipes;
using System.Threading;

internal class Program
{
	private static int Main()
	{
		while (true)
		{
			using (NamedPipeServerStream pipe = new NamedPipeServerStream("actisync"))
			{
				pipe.WaitForConnection();
				if (new StreamReader(pipe).ReadLine() == "2")
				{
					Thread.Sleep(1000);
					return 0;
				}
			}
		}
	}
}
