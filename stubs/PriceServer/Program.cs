// Stand-in for the ad price server: serves a file's text for GET /api/getPlacementsPrice/{app}/{store}, reached as an HTTP proxy.
// Usage: dotnet run --project stubs/PriceServer -- FILE [PORT]   (then http_proxy=http://127.0.0.1:PORT)
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;

string file = args[0];
int port = args.Length > 1 ? int.Parse(args[1]) : 8089;
TcpListener listener = new TcpListener(IPAddress.Loopback, port);
listener.Start();
Console.WriteLine($"PriceServer: serving {file} on 127.0.0.1:{port}");
while (true) {
	using TcpClient client = listener.AcceptTcpClient();
	using NetworkStream stream = client.GetStream();
	StreamReader reader = new StreamReader(stream, Encoding.ASCII);
	string[] request = (reader.ReadLine() ?? "").Split(' ');
	while (!string.IsNullOrEmpty(reader.ReadLine())) { }
	string target = request.Length > 1 ? request[1] : "";
	string path = Uri.TryCreate(target, UriKind.Absolute, out Uri uri) ? uri.AbsolutePath : target;
	bool found = request[0] == "GET" && Regex.IsMatch(path, "^/api/getPlacementsPrice/[^/]+/[^/]+$");
	byte[] body = Encoding.UTF8.GetBytes(found ? File.ReadAllText(file) : "Not Found");
	string status = found ? "200 OK" : "404 Not Found";
	Console.WriteLine($"{request[0]} {target} -> {status}");
	byte[] head = Encoding.ASCII.GetBytes($"HTTP/1.1 {status}\r\nContent-Type: text/plain; charset=utf-8\r\nContent-Length: {body.Length}\r\nConnection: close\r\n\r\n");
	stream.Write(head);
	stream.Write(body);
}
