// Stand-in for the game's score server, not the real one: serves getbest12.php, otapisteet2.php and
// tallenna2.php on this machine's loopback, and keeps its table in the text file named first on the
// command line, one row a line (name:score:seconds:dd.MM.yy:replay), best score first.
// Start: dotnet run --project stubs/ScoreServer -- TABLE --urls http://127.0.0.1:PORT
using System.Net;

var table = args[0];
var builder = WebApplication.CreateBuilder(args[1..]);
builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
var app = builder.Build();

List<string> Rows() => File.ReadAllLines(table).Where(row => row != "").ToList();
int Score(string row) => int.Parse(row.Split(':')[1]);

app.Run(async context => {
	var request = context.Request;
	var path = request.Path.Value;
	var form = request.HasFormContentType ? await request.ReadFormAsync() : null;
	Console.WriteLine(request.Method + " " + path + (form == null ? "" : " " + string.Join(" ", form.Select(f => f.Key + "=" + f.Value))));
	string reply;
	if (path.EndsWith("/getbest12.php")) {
		reply = Rows().Select(Score).DefaultIfEmpty(0).First().ToString();
	} else if (path.EndsWith("/otapisteet2.php")) {
		reply = string.Join("|", Rows().Take(10));
	} else if (path.EndsWith("/tallenna2.php") && form != null) {
		int score = int.Parse(form["s"]);
		var rows = Rows();
		rows.Insert(rows.Count(row => Score(row) >= score),
			$"{WebUtility.UrlDecode(form["n"])}:{score}:{form["t"]}:{DateTime.Today:dd.MM.yy}:{form["r"]}");
		File.WriteAllLines(table, rows);
		reply = "1";
	} else {
		context.Response.StatusCode = 404;
		reply = "not found";
	}
	await context.Response.WriteAsync(reply);
});
app.Run();
