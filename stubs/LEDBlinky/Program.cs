// Stand-in for LEDBlinky.exe, the LED controller program the plug-ins talk to (run by Mono).
// It registers the window class TfrmLEDBlinky with the user32 stand-in (a unix socket named after the
// class in $USER32_WINDOWS_DIR, default /tmp/user32-windows), and for each WM_COPYDATA message writes
// "<WAIT|ASYNC> <text>" to its standard output and to messages.log in its own folder, then answers 0,
// the plug-ins' success value. It runs until stopped.
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using Mono.Unix;

static class Program
{
	static void Main()
	{
		string dir = Environment.GetEnvironmentVariable("USER32_WINDOWS_DIR") ?? "/tmp/user32-windows";
		string window = Path.Combine(dir, "TfrmLEDBlinky");
		// The plug-ins start it with a Windows path, whose backslashes are folder separators here.
		string log = Path.Combine(Path.GetDirectoryName(typeof(Program).Assembly.Location.Replace('\\', '/')), "messages.log");
		Directory.CreateDirectory(dir);
		File.Delete(window);
		Socket listener = new Socket(AddressFamily.Unix, SocketType.Stream, ProtocolType.IP);
		listener.Bind(new UnixEndPoint(window));
		listener.Listen(16);
		while (true)
		{
			using (Socket client = listener.Accept())
			{
				// FindWindowA only connects to see that the window exists.
				byte[] header = Receive(client, 16);
				if (header == null) continue;
				byte[] text = Receive(client, (int)BitConverter.ToInt64(header, 8));
				if (text == null) continue;
				string line = (BitConverter.ToInt64(header, 0) == 0 ? "WAIT " : "ASYNC ") + Encoding.UTF8.GetString(text).TrimEnd('\0');
				Console.WriteLine(line);
				File.AppendAllText(log, line + "\n");
				client.Send(BitConverter.GetBytes(0L));
			}
		}
	}

	static byte[] Receive(Socket client, int size)
	{
		byte[] buffer = new byte[size];
		for (int read = 0, n; read < size; read += n)
		{
			n = client.Receive(buffer, read, size - read, SocketFlags.None);
			if (n == 0) return null;
		}
		return buffer;
	}
}
