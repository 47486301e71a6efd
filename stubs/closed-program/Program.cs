// Stand-in for the program the tool closes: it serves that program's pipe, reads one line a
// connection and exits 0 on the Close command ("2"); any other line is ignored.
using System.IO;
using System.IO.Pipes;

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
					return 0;
				}
			}
		}
	}
}
