// Stand-in for the Ticketpark ticketing service, an outside server that can't be had here. It
// serves on 127.0.0.1 the calls that TicketparkApiClient makes, on the catalogue in
// catalogue.json beside it, with shows dated relative to the day it starts. It is not the
// real service.
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace Ticketpark.StandIn
{
    public class TicketparkStandIn : IDisposable
    {
        public class Show
        {
            public string Pid, Name, Event;
            public DateTime Start, End;
            public int Capacity;
            public List<JObject> Products;
        }

        public class Ticket
        {
            public string Pid, Show, Price, Sector, Code;
            public bool Cancelled;
        }

        public class Booking
        {
            public List<Ticket> Tickets = new List<Ticket>();
            public bool Paid;
            public double AmountPaid;
        }

        private readonly HttpListener _listener = new HttpListener();
        private readonly JObject _catalogue;
        private readonly TimeSpan _tokenLifetime;
        private readonly Dictionary<string, DateTime> _tokens = new Dictionary<string, DateTime>();
        private int _nextId;

        public List<Show> Shows { get; }
        public Dictionary<string, Booking> Bookings { get; } = new Dictionary<string, Booking>();
        public int TokensIssued => _tokens.Count;

        public TicketparkStandIn(string cataloguePath, int port, TimeSpan tokenLifetime)
        {
            _catalogue = JObject.Parse(File.ReadAllText(cataloguePath));
            _tokenLifetime = tokenLifetime;
            var products = _catalogue["products"].ToDictionary(p => (string)p["product_id"], p => (JObject)p);
            Shows = _catalogue["shows"].Select(s =>
            {
                var start = DateTime.Today.AddDays((int)s["day"]) + TimeSpan.Parse((string)s["time"]);
                return new Show
                {
                    Pid = (string)s["pid"],
                    Name = (string)s["name"],
                    Event = (string)s["event"],
                    Start = start,
                    End = start.AddMinutes((int)s["minutes"]),
                    Capacity = (int)s["capacity"],
                    Products = s["products"].Select(p => products[(string)p]).ToList()
                };
            }).ToList();
            _listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        }

        public int Available(Show show)
        {
            return show.Capacity - Bookings.Values.SelectMany(b => b.Tickets).Count(t => t.Show == show.Pid && !t.Cancelled);
        }

        public void Start()
        {
            _listener.Start();
            Task.Run(() =>
            {
                while (_listener.IsListening)
                {
                    HttpListenerContext context;
                    try
                    {
                        context = _listener.GetContext();
                    }
                    catch (Exception)
                    {
                        return;
                    }
                    lock (this)
                    {
                        Handle(context);
                    }
                }
            });
        }

        public void Dispose()
        {
            _listener.Close();
        }

        private void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            var body = new StreamReader(request.InputStream).ReadToEnd();
            var route = $"{request.HttpMethod} {request.Url.AbsolutePath}";
            var auth = request.Headers["Authorization"] ?? "";
            int status = 200;
            object answer = null;
            Match m;
            if (route == "POST /oauth/v2/token")
            {
                answer = Login(auth, JObject.Parse(body));
                status = answer == null ? 401 : 200;
            }
            else if (!auth.StartsWith("Bearer ") || !_tokens.TryGetValue(auth.Substring(7), out var expiry) || expiry < DateTime.UtcNow)
            {
                status = 401;
            }
            else if ((m = Regex.Match(route, "^(GET|POST) /zalrotor/hosts/([^/]+)/(shows/|shows/([^/]+)/items/|reserve|confirm)$")).Success
                && m.Groups[2].Value == (string)_catalogue["host"])
            {
                var call = m.Groups[3].Value;
                if (call == "shows/")
                {
                    answer = ShowsBetween(ParseDate(request.QueryString["from"]), ParseDate(request.QueryString["to"]));
                }
                else if (call == "reserve")
                {
                    answer = Reserve(JObject.Parse(body));
                }
                else if (call == "confirm")
                {
                    var confirmation = JObject.Parse(body);
                    if (Bookings.TryGetValue((string)confirmation["booking"] ?? "", out var booking))
                    {
                        booking.AmountPaid = (double)confirmation["amount_paid"];
                        booking.Paid = true;
                    }
                    else status = 404;
                }
                else
                {
                    var show = Shows.FirstOrDefault(s => s.Pid == m.Groups[4].Value);
                    if (show != null)
                    {
                        int available = Available(show);
                        answer = new { products = show.Products.Select(p => new { product_id = p["product_id"], available }) };
                    }
                    else status = 404;
                }
            }
            else if ((m = Regex.Match(route, "^DELETE /bookings/([^/]+)$")).Success)
            {
                if (Bookings.TryGetValue(m.Groups[1].Value, out var booking))
                {
                    booking.Tickets.ForEach(t => t.Cancelled = true);
                }
                else status = 404;
            }
            else if ((m = Regex.Match(route, "^DELETE /tickets/([^/]+)$")).Success)
            {
                var ticket = Bookings.Values.SelectMany(b => b.Tickets).FirstOrDefault(t => t.Pid == m.Groups[1].Value && !t.Cancelled);
                if (ticket != null)
                {
                    ticket.Cancelled = true;
                }
                else status = 404;
            }
            else status = 404;

            context.Response.StatusCode = status;
            var bytes = Encoding.UTF8.GetBytes(answer == null ? "{}" : JsonConvert.SerializeObject(answer));
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        private object Login(string auth, JObject login)
        {
            var client = $"{_catalogue["client_key"]}:{_catalogue["client_secret"]}";
            if (auth != "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(client))
                || (string)login["username"] != (string)_catalogue["username"]
                || (string)login["password"] != (string)_catalogue["password"]
                || (string)login["grant_type"] != "password")
            {
                return null;
            }
            var token = Guid.NewGuid().ToString("N");
            _tokens[token] = DateTime.UtcNow + _tokenLifetime;
            return new { access_token = token };
        }

        private static DateTime ParseDate(string value)
        {
            return DateTime.ParseExact(value, "yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
        }

        private object ShowsBetween(DateTime from, DateTime to)
        {
            return Shows.Where(s => s.Start >= from && s.Start < to).Select(s => new
            {
                name = s.Name,
                start = s.Start,
                end = s.End,
                capacity = s.Capacity,
                available = Available(s),
                image = "",
                ticketpark_data = new { pid = s.Pid },
                @event = new { name = s.Event, image = "", ticketpark_data = new { pid = s.Event } }
            }).ToList();
        }

        /// <summary>
        /// Issues up to what is still available of each ticket line, into the booking named or a
        /// new one, and answers with the tickets issued by this request.
        /// </summary>
        private object Reserve(JObject request)
        {
            var id = (string)request["booking"];
            if (id == null || !Bookings.TryGetValue(id, out var booking))
            {
                id = $"B{++_nextId}";
                booking = Bookings[id] = new Booking();
            }
            var issued = new List<Ticket>();
            foreach (var line in request["tickets"])
            {
                var show = Shows.FirstOrDefault(s => s.Pid == (string)line["show"]);
                if (show == null || !show.Products.Any(p => (string)p["sector"] == (string)line["sector"] && (string)p["price"] == (string)line["price"]))
                {
                    continue;
                }
                for (int count = Math.Min((int)line["quantity"], Available(show)); count > 0; count--)
                {
                    var ticket = new Ticket
                    {
                        Pid = $"T{++_nextId}",
                        Show = show.Pid,
                        Sector = (string)line["sector"],
                        Price = (string)line["price"],
                        Code = Guid.NewGuid().ToString("N").Substring(0, 12)
                    };
                    booking.Tickets.Add(ticket);
                    issued.Add(ticket);
                }
            }
            return new
            {
                booking = id,
                tickets = issued.Select(t => new { pid = t.Pid, show = t.Show, price = t.Price, sector = t.Sector, code = t.Code })
            };
        }

        /// <summary>
        /// Arguments: the port (8085 when none) and the token lifetime in seconds (3600 when none).
        /// </summary>
        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8085;
            var lifetime = TimeSpan.FromSeconds(args.Length > 1 ? int.Parse(args[1]) : 3600);
            var catalogue = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "catalogue.json");
            var standIn = new TicketparkStandIn(catalogue, port, lifetime);
            standIn.Start();
            Console.WriteLine($"Ticketpark stand-in on http://127.0.0.1:{port}/");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
