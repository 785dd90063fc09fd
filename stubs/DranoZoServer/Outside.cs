// Stand-ins for the two outside services the app calls: Stripe's token endpoint (POST /v1/tokens,
// form-encoded as Stripe.net sends it) and the map directions endpoint (/maps/api/directions/json,
// a straight-line route between the given points). Also the test paths (/_test/...).
using System.Globalization;
using System.Text;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace DranoZoServer;

public static partial class Program
{
    static IResult StripeError(int http, string type, string message, string? code = null, string? param = null) =>
        Results.Json(new { error = new { type, code, message, param } }, Out, statusCode: http);

    static bool Luhn(string digits)
    {
        int sum = 0; bool dbl = false;
        for (int i = digits.Length - 1; i >= 0; i--)
        {
            int n = digits[i] - '0';
            if (dbl) { n *= 2; if (n > 9) n -= 9; }
            sum += n; dbl = !dbl;
        }
        return digits.Length >= 12 && sum % 10 == 0;
    }

    static string Brand(string n) =>
        n.StartsWith("4") ? "Visa" :
        n.Length >= 2 && (n[..2] is "51" or "52" or "53" or "54" or "55" || n.StartsWith("2")) ? "MasterCard" :
        n.StartsWith("34") || n.StartsWith("37") ? "American Express" :
        n.StartsWith("6011") || n.StartsWith("65") ? "Discover" : "Unknown";

    static bool AbaRouting(string r) => r.Length == 9 && r.All(char.IsDigit) &&
        (3 * (r[0] + r[3] + r[6] - 3 * '0') + 7 * (r[1] + r[4] + r[7] - 3 * '0') + (r[2] + r[5] + r[8] - 3 * '0')) % 10 == 0;

    static void MapOutside(WebApplication app, DataStore db)
    {
        // Stripe: POST /v1/tokens (card, bank_account, account / person-update tokens)
        app.MapPost("/v1/tokens", async (HttpRequest r) =>
        {
            var auth = r.Headers.Authorization.ToString();
            if (!auth.StartsWith("Bearer ") || auth.Length <= 7)
                return StripeError(401, "invalid_request_error", "You did not provide an API key.");
            var form = r.HasFormContentType ? await r.ReadFormAsync() : new FormCollection(new());
            string V(string k) => form[k].ToString().Trim();
            var fields = form.Keys.ToDictionary(k => k, k => form[k].ToString());
            var now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            lock (db.Gate)
            {
                var tok = new StripeTokenData { Id = "tok_" + Convert.ToHexString(Guid.NewGuid().ToByteArray())[..24].ToLowerInvariant(), Fields = fields };
                object body;
                if (form.Keys.Any(k => k.StartsWith("card[")))
                {
                    var number = new string(V("card[number]").Where(char.IsDigit).ToArray());
                    if (!Luhn(number)) return StripeError(402, "card_error", "Your card number is incorrect.", "incorrect_number", "number");
                    int month = (int)Num(V("card[exp_month]")), year = (int)Num(V("card[exp_year]"));
                    if (year < 100) year += 2000;
                    if (month < 1 || month > 12) return StripeError(402, "card_error", "Your card's expiration month is invalid.", "invalid_expiry_month", "exp_month");
                    if (year < DateTime.UtcNow.Year || (year == DateTime.UtcNow.Year && month < DateTime.UtcNow.Month))
                        return StripeError(402, "card_error", "Your card's expiration year is invalid.", "invalid_expiry_year", "exp_year");
                    var cvc = V("card[cvc]");
                    if (cvc.Length > 0 && (cvc.Length < 3 || cvc.Length > 4 || !cvc.All(char.IsDigit)))
                        return StripeError(402, "card_error", "Your card's security code is invalid.", "invalid_cvc", "cvc");
                    var credit = db.Config("StripeCreditCardPrefixes", "").Split(',', StringSplitOptions.RemoveEmptyEntries).Any(p => number.StartsWith(p.Trim()));
                    tok.Type = "card"; tok.Last4 = number[^4..]; tok.Brand = Brand(number); tok.ExpMonth = month.ToString(); tok.ExpYear = year.ToString();
                    tok.Fields = new Dictionary<string, string> { ["funding"] = credit ? "credit" : "debit" };   // the full number is not kept
                    body = new
                    {
                        id = tok.Id, @object = "token", type = "card", created = now, livemode = false, used = false, client_ip = "127.0.0.1",
                        card = new
                        {
                            id = "card_" + db.NextId(), @object = "card", brand = tok.Brand, last4 = tok.Last4, exp_month = month, exp_year = year,
                            funding = credit ? "credit" : "debit", country = "US", currency = V("card[currency]") is { Length: > 0 } c ? c : "usd", cvc_check = cvc.Length > 0 ? "unchecked" : null,
                        },
                    };
                }
                else if (form.Keys.Any(k => k.StartsWith("bank_account[")))
                {
                    var routing = V("bank_account[routing_number]");
                    var account = V("bank_account[account_number]");
                    if (!AbaRouting(routing)) return StripeError(400, "invalid_request_error", "Routing number must have 9 digits and be a valid routing number.", "routing_number_invalid", "bank_account[routing_number]");
                    if (account.Length < 4 || account.Length > 17 || !account.All(char.IsDigit)) return StripeError(400, "invalid_request_error", "The account number is invalid.", "account_number_invalid", "bank_account[account_number]");
                    tok.Type = "bank_account"; tok.Last4 = account[^4..]; tok.RoutingNumber = routing; tok.HolderName = V("bank_account[account_holder_name]");
                    tok.Fields = new Dictionary<string, string>();
                    body = new
                    {
                        id = tok.Id, @object = "token", type = "bank_account", created = now, livemode = false, used = false, client_ip = "127.0.0.1",
                        bank_account = new
                        {
                            id = "ba_" + db.NextId(), @object = "bank_account", account_holder_name = tok.HolderName,
                            account_holder_type = V("bank_account[account_holder_type]"), bank_name = "STRIPE TEST BANK", country = V("bank_account[country]").ToUpperInvariant(),
                            currency = V("bank_account[currency]"), last4 = tok.Last4, routing_number = routing, status = "new",
                        },
                    };
                }
                else if (form.Keys.Any(k => k.StartsWith("account[") || k.StartsWith("person[")))
                {
                    tok.Type = "account";
                    foreach (var k in fields.Keys.Where(k => k.Contains("ssn") || k.Contains("id_number")).ToList()) fields[k] = "";   // not kept
                    body = new { id = tok.Id, @object = "token", type = "account", created = now, livemode = false, used = false, client_ip = "127.0.0.1" };
                }
                else return StripeError(400, "invalid_request_error", "You must supply either a card, bank account, account or person.", "parameter_missing");
                db.StripeTokens[tok.Id] = tok;
                db.Log($"stripe token {tok.Id} type={tok.Type}");
                return Results.Json(body, Out);
            }
        });

        // Directions: straight-line legs through origin, waypoints and destination ("lat,lng" or a known address)
        app.MapGet("/maps/api/directions/json", (HttpRequest r) =>
        {
            if (string.IsNullOrWhiteSpace(r.Query["key"])) return Results.Json(new { error_message = "The provided API key is invalid.", routes = Array.Empty<object>(), status = "REQUEST_DENIED" }, Out);
            var names = new List<string> { r.Query["origin"].ToString() };
            names.AddRange(r.Query["waypoints"].ToString().Split('|').Select(w => w.Trim()).Where(w => w.Length > 0 && !w.StartsWith("optimize:")));
            names.Add(r.Query["destination"].ToString());
            var pts = new List<(double Lat, double Lng, string Name)>();
            lock (db.Gate)
                foreach (var n in names)
                {
                    var p = Locate(db, n);
                    if (p == null) return Results.Json(new { geocoded_waypoints = Array.Empty<object>(), routes = Array.Empty<object>(), status = "NOT_FOUND" }, Out);
                    pts.Add((p.Value.Lat, p.Value.Lng, n));
                }
            var legs = new List<object>();
            double totalKm = 0;
            for (int i = 0; i + 1 < pts.Count; i++)
            {
                var (a, b) = (pts[i], pts[i + 1]);
                var km = Km(a.Lat, a.Lng, b.Lat, b.Lng); totalKm += km;
                var secs = Seconds(db, km);
                var dist = new { text = (km * 0.621371).ToString("0.0", CultureInfo.InvariantCulture) + " mi", value = (int)Math.Round(km * 1000) };
                var dur = new { text = Math.Max(1, (int)Math.Round(secs / 60.0)) + " mins", value = secs };
                var start = new { lat = a.Lat, lng = a.Lng };
                var end = new { lat = b.Lat, lng = b.Lng };
                legs.Add(new
                {
                    distance = dist, duration = dur, start_address = a.Name, end_address = b.Name, start_location = start, end_location = end,
                    steps = new[] { new { distance = dist, duration = dur, start_location = start, end_location = end, html_instructions = "Head to " + b.Name, polyline = new { points = Polyline(new[] { (a.Lat, a.Lng), (b.Lat, b.Lng) }) }, travel_mode = "DRIVING", maneuver = "" } },
                    traffic_speed_entry = Array.Empty<object>(), via_waypoint = Array.Empty<object>(),
                });
            }
            return Results.Json(new
            {
                geocoded_waypoints = pts.Select(p => new { geocoder_status = "OK", place_id = "", types = new[] { "street_address" } }).ToList(),
                routes = new[]
                {
                    new
                    {
                        bounds = new { northeast = new { lat = pts.Max(p => p.Lat), lng = pts.Max(p => p.Lng) }, southwest = new { lat = pts.Min(p => p.Lat), lng = pts.Min(p => p.Lng) } },
                        copyrights = "Straight-line route (local stand-in)", legs,
                        overview_polyline = new { points = Polyline(pts.Select(p => (p.Lat, p.Lng))) },
                        summary = $"{(totalKm * 0.621371).ToString("0.0", CultureInfo.InvariantCulture)} mi straight line", warnings = Array.Empty<object>(), waypoint_order = Array.Empty<object>(),
                    },
                },
                status = "OK",
            }, Out);
        });
    }

    /// <summary>"lat,lng" or an address known from the seed (stores and orders).</summary>
    static (double Lat, double Lng)? Locate(DataStore db, string s)
    {
        var parts = s.Split(',');
        if (parts.Length == 2 && double.TryParse(parts[0].Trim(), NumberStyles.Float, Inv, out var la) && double.TryParse(parts[1].Trim(), NumberStyles.Float, Inv, out var lo))
            return (la, lo);
        static string Norm(string x) => new string(x.ToLowerInvariant().Where(char.IsLetterOrDigit).ToArray());
        var key = Norm(s);
        if (key.Length == 0) return null;
        foreach (var st in db.Stores)
            if (Norm(st.FullAddress) == key || Norm(st.Address1) == key || Norm(st.Name) == key) return (st.Latitude, st.Longitude);
        foreach (var o in db.Jobs.SelectMany(j => j.Orders))
            if (Norm(o.FullAddress) == key || Norm(o.Address1) == key) return (o.Latitude, o.Longitude);
        return null;
    }

    /// <summary>Google's encoded polyline format.</summary>
    static string Polyline(IEnumerable<(double Lat, double Lng)> points)
    {
        var sb = new StringBuilder();
        long pLat = 0, pLng = 0;
        void Enc(long v) { v = v < 0 ? ~(v << 1) : v << 1; while (v >= 0x20) { sb.Append((char)((0x20 | (v & 0x1f)) + 63)); v >>= 5; } sb.Append((char)(v + 63)); }
        foreach (var (lat, lng) in points)
        {
            long la = (long)Math.Round(lat * 1e5), ln = (long)Math.Round(lng * 1e5);
            Enc(la - pLat); Enc(ln - pLng); pLat = la; pLng = ln;
        }
        return sb.ToString();
    }

    static void MapTest(WebApplication app, DataStore db)
    {
        // Plain pages for the config links (terms, support, chat, registration).
        app.MapGet("/pages/{name}", (string name) => Results.Content($"<html><body><h1>DranoZo {System.Net.WebUtility.HtmlEncode(name)}</h1></body></html>", "text/html"));
        // The newest OTP sent to a driver (id, e-mail or mobile number); also written to the log.
        app.MapGet("/_test/otp/{who}", (string who) => db.LastOtp(who) is { } o
            ? Results.Json(new { o.DriverId, o.Purpose, o.Code, o.Destination }, Out) : Results.NotFound());
        // Cancel a job as a partner or DranoZo would ("partner_cancelled" / "dranozo_cancelled").
        app.MapPost("/_test/jobs/{id:int}/cancel", (int id, string? by) =>
        {
            lock (db.Gate)
            {
                var j = db.Job(id);
                if (j == null) return Results.NotFound();
                j.JobStatus = "cancelled"; j.CancelledBy = string.IsNullOrEmpty(by) ? "partner_cancelled" : by;
                foreach (var o in j.Orders.Where(o => o.Status != "delivered")) o.Status = "cancelled";
                return Results.Json(new { j.JobId, j.JobStatus, j.CancelledBy }, Out);
            }
        });
        // The next `count` calls to an API path (e.g. Event) answer as the backend does when it times
        // out: the envelope with StatusCode 417, nothing applied (or, with applied=true, the call
        // is carried out and only its answer is lost).
        var failNext = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        var failApplied = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        app.MapPost("/_test/fail-next/{count:int}", (int count, string path, bool? applied) =>
        {
            lock (failNext) { failNext[A + path] = count; if (applied == true) failApplied.Add(A + path); else failApplied.Remove(A + path); }
            return Results.Ok();
        });
        app.Use(async (ctx, next) =>
        {
            bool fail, applied;
            lock (failNext)
            {
                fail = failNext.TryGetValue(ctx.Request.Path.Value ?? "", out var left) && left > 0;
                if (fail) failNext[ctx.Request.Path.Value!] = left - 1;
                applied = fail && failApplied.Contains(ctx.Request.Path.Value!);
            }
            if (applied)
            {
                var body = ctx.Response.Body;
                ctx.Response.Body = new MemoryStream();
                await next();
                ctx.Response.Body = body;
                ctx.Response.Headers.ContentLength = null;
            }
            if (fail) await Fail("servertimeout", "The server did not answer in time.", null, 417).ExecuteAsync(ctx);
            else await next();
        });
        // A view of the state for assertions (no passwords).
        app.MapGet("/_test/state", () =>
        {
            lock (db.Gate)
                return Results.Json(new
                {
                    Drivers = db.Drivers.Select(d => new { d.Driverid, d.Email, d.MobileNo, d.Status, d.CurrentStatus, d.Online, d.Areas, d.Vehicles, d.Payout, d.Payouts, d.Notifications }),
                    Jobs = db.Jobs.Select(j => new { j.JobId, j.JobStatus, j.DriverId, j.CancelledBy, Orders = j.Orders.Select(o => new { o.OrderId, o.Status, o.ReturnReason, o.Proofs }) }),
                    Slots = db.Slots.Where(s => s.Bookings.Count > 0).Select(s => new { s.SlotId, s.AreaId, Date = s.Date.ToString("yyyy-MM-dd"), s.Bookings }),
                    db.JobEvents, db.DriverEvents, MobileLogs = db.MobileLogs.Count, Exceptions = db.Exceptions.Count, Devices = db.Devices.Count, Locations = db.Locations.Count,
                }, Out);
        });
    }
}
