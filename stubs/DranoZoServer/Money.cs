// Stand-in for the DranoZo driver backend: shift slots, earnings computed from delivered jobs, instant
// payouts and the payout set-up (which keeps the Stripe token ids the app sends).
using System.Globalization;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace DranoZoServer;

public static partial class Program
{
    static List<long> AreaIds(DataStore db, DriverData d, string areaId)
    {
        var ids = areaId.Split(new[] { '@', ',', ';', '|', ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(x => (long)Num(x)).Where(x => x > 0).ToList();
        return ids.Count > 0 ? ids : d.Areas;
    }

    static object SlotJson(DataStore db, SlotData s, DriverData d)
    {
        var confirmed = s.Bookings.Count(b => b.Status == "Confirmed");
        var waiting = s.Bookings.Where(b => b.Status == "WaitingList").ToList();
        var mine = s.Bookings.FirstOrDefault(b => b.DriverId == d.Driverid);
        var status = mine?.Status ?? "Open";
        string T(DateTime t) => t.ToString("h:mm tt", CultureInfo.InvariantCulture);
        return new
        {
            SlotId = s.SlotId, BookingId = long.Parse(s.Date.ToString("yyyyMMdd")), BookingDate = s.Date.ToString("yyyy-MM-ddT00:00:00"),
            StartTime = s.Start.ToString("HH:mm"), EndTime = s.End.ToString("HH:mm"),
            BookingsAllowed = Math.Max(0, s.BookingsAllowed - confirmed), BookedCount = confirmed, WaitingListCount = waiting.Count,
            DriverBookingId = mine?.DriverBookingId ?? 0, DriverId = mine == null ? 0 : d.Driverid, Status = status, StatusText = status,
            AllotmentDate = s.Date.ToString("yyyy-MM-ddT00:00:00"), StartTimeText = T(s.Start), EndTimeText = T(s.End), FullTimeText = T(s.Start) + " - " + T(s.End),
            StartDateTime = Utc(s.Start.ToUniversalTime()), EndDateTime = Utc(s.End.ToUniversalTime()),
            StartDateTimeText = T(s.Start), EndDateTimeText = T(s.End),
            DriverWaitingListCount = mine?.Status == "WaitingList" ? (waiting.IndexOf(mine) + 1).ToString() : "0",
            IsCurrentDateSlot = s.Date == DateTime.Today, RegionId = s.RegionId, AreaId = s.AreaId,
        };
    }

    static void MapSlots(WebApplication app, DataStore db)
    {
        // #43 days that have slots in the areas, from the given date on
        app.MapGet(A + "DriverBooking/GetBookingDates/{driverId:int}/{areaId}/{date}", (HttpRequest r, int driverId, string areaId, string date) => Authed(r, db, d =>
        {
            var from = ParseDate(date) ?? DateTime.Today;
            var areas = AreaIds(db, d, areaId);
            return Ok(db.Slots.Where(s => areas.Contains(s.AreaId) && s.Date >= from).Select(s => s.Date).Distinct().OrderBy(x => x)
                .Select(x => new { BookingId = long.Parse(x.ToString("yyyyMMdd")), BookingDate = x.ToString("yyyy-MM-dd") }).ToList());
        }, driverId));

        // #44 the slots of a day
        app.MapGet(A + "DriverBooking/GetDriverSlotsByDate/{driverId:int}/{areaId}/{date}", (HttpRequest r, int driverId, string areaId, string date) => Authed(r, db, d =>
        {
            var day = ParseDate(date);
            if (day == null) return Fail("invaliddate", "The date is not valid.");
            var areas = AreaIds(db, d, areaId);
            return Ok(db.Slots.Where(s => areas.Contains(s.AreaId) && s.Date == day).OrderBy(s => s.Start).Select(s => SlotJson(db, s, d)).ToList());
        }, driverId));

        // #45 the driver's booked slots on a date (the date segment may hold spaces and colons)
        app.MapGet(A + "DriverBooking/GetDriversAllotedSlots/{driverId:int}/{**date}", (HttpRequest r, int driverId, string date) => Authed(r, db, d =>
        {
            var day = ParseDate(date);
            if (day == null) return Fail("invaliddate", "The date is not valid.");
            return Ok(db.Slots.Where(s => s.Date == day && s.Bookings.Any(b => b.DriverId == d.Driverid)).OrderBy(s => s.Start).Select(s => SlotJson(db, s, d)).ToList());
        }, driverId));

        // #46 book ("alot") or cancel a slot, within the per-day maximum
        app.MapPost(A + "DriverBooking/BookOrCancelSlot/{op}", async (HttpRequest r, string op) =>
        {
            var b = await Body(r);
            return Authed(r, db, d =>
            {
                var s = db.Slots.FirstOrDefault(x => x.SlotId == L(b, "SlotId"));
                if (s == null) return Fail("slotnotfound", "This slot does not exist.");
                var mine = s.Bookings.FirstOrDefault(x => x.DriverId == d.Driverid);
                if (op.Equals("cancel", StringComparison.OrdinalIgnoreCase))
                {
                    if (mine == null) return Fail("slotnotbooked", "You have not booked this slot.");
                    if (s.Start <= DateTime.Now) return Fail("slotstarted", "A slot that has started cannot be cancelled.");
                    s.Bookings.Remove(mine);
                    if (mine.Status == "Confirmed" && s.Bookings.FirstOrDefault(x => x.Status == "WaitingList") is { } next) next.Status = "Confirmed";
                    return Ok(SlotJson(db, s, d), "Your slot has been cancelled.", "slotcancelled");
                }
                if (!op.Equals("alot", StringComparison.OrdinalIgnoreCase)) return Fail("invalidoperation", $"Unknown operation '{op}'.");
                if (mine != null) return Fail("slotalreadybooked", "You have already booked this slot.");
                if (s.End <= DateTime.Now) return Fail("slotpassed", "This slot is over.");
                if (!d.Areas.Contains(s.AreaId)) return Fail("areanotselected", "This slot is outside your delivery areas.");
                var max = (int)Num(db.Config("MaxSlotsDriverCanBookPerDay", "0"));
                var booked = db.Slots.Count(x => x.Date == s.Date && x.Bookings.Any(y => y.DriverId == d.Driverid));
                if (max > 0 && booked >= max) return Fail("maxslotbooked", $"You can book at most {max} slots a day.");
                var confirmed = s.Bookings.Count(x => x.Status == "Confirmed");
                var booking = new SlotBooking { DriverBookingId = db.NextId(), DriverId = d.Driverid, BookedAt = DateTime.UtcNow, Status = confirmed < s.BookingsAllowed ? "Confirmed" : "WaitingList" };
                s.Bookings.Add(booking);
                return booking.Status == "Confirmed"
                    ? Ok(SlotJson(db, s, d), "Your slot has been booked.", "slotbooked")
                    : Ok(SlotJson(db, s, d), "The slot is full; you are on its waiting list.", "slotwaitinglist");
            });
        });

        // #47 answers to the previous-night / on-the-day slot prompts
        foreach (var kind in new[] { "SaveDriverResponseForPreviousDayNotification", "SaveDriverResponseForOnDayNotification" })
            app.MapPost(A + "PushNotifications/" + kind, async (HttpRequest r) =>
            {
                var b = await Body(r);
                return Authed(r, db, d =>
                {
                    var ids = (b["LstSlotIds"] as JsonArray ?? new JsonArray()).Select(x => (long)Num(x?.ToString() ?? "")).ToList();
                    var unknown = ids.Where(id => !db.Slots.Any(s => s.SlotId == id && s.Bookings.Any(x => x.DriverId == d.Driverid))).ToList();
                    if (unknown.Count > 0) return Fail("slotnotbooked", "Some of these slots are not booked by you.");
                    db.SlotPromptResponses.Add(kind + " " + b.ToJsonString());
                    return Ok("", "Thank you, your answer has been saved.");
                });
            });
    }

    record Delivered(JobData Job, DateTime At, double Fee, double Tip, double Extra, double Miles, double Hours);

    static List<Delivered> DeliveredJobs(DataStore db, DriverData d) => db.Jobs
        .Where(j => j.DriverId == d.Driverid && j.JobStatus == "delivered" && j.DeliveredAt != null)
        .Select(j => { var p = JobPay(j); return new Delivered(j, j.DeliveredAt!.Value.ToLocalTime(), p.Fee, p.Tip, p.Extra, JobMiles(db, j), ((j.DeliveredAt - (j.ConfirmedAt ?? j.DeliveredAt))!.Value).TotalHours); })
        .ToList();

    static double Unpaid(DataStore db, DriverData d) =>
        Math.Round(DeliveredJobs(db, d).Sum(x => x.Fee + x.Tip + x.Extra) - d.Payouts.Sum(p => p.Amount + p.Fee), 2);

    static object PayoutJson(PayoutRecord p) => new
    {
        PayoutId = p.PayoutId, Amount = Money(p.Amount), Fee = p.Fee, Status = p.Status, PayOutInfo = p.PayOutInfo,   // the app shows Amount as it comes
        PayOutDateTime = Utc(p.PayOutDateTime), StrPayOutDateTime = p.PayOutDateTime.ToLocalTime().ToString("MMM dd, yyyy h:mm tt", CultureInfo.InvariantCulture),
    };

    static object StripeJson(DataStore db, DriverData d)
    {
        var p = d.Payout;
        return new
        {
            StripeAccountId = p.StripeAccountId, CardId = p.CardId, VerificationStatus = p.VerificationStatus,
            CashOutEnable = db.Config("CashOutEnable", "true") == "true",   // cash-out offered to drivers (a setting)
            StripeAccountDetails = string.IsNullOrEmpty(p.StripeAccountId) ? null : new
            {
                FirstName = p.FirstName, LastName = p.LastName, SSNLast4 = p.SSNLast4, AddressLine1 = p.AddressLine1, AddressLine2 = p.AddressLine2,
                City = p.City, State = p.State, Zip = p.Zip, DateOfBirth = string.IsNullOrEmpty(p.DateOfBirth) ? null : p.DateOfBirth,
                IsDateOfBirthEdittable = true, IsSSNLast4Edittable = true, IsAddressEdittable = true, IsLegalNameEdittable = true,
            },
            StripeBankDetails = string.IsNullOrEmpty(p.BankId) ? null : new { AccountHolderName = p.BankHolderName, AccountNumber = "XXXXX" + p.BankLast4, RoutingNumber = p.RoutingNumber, BankName = p.BankName },
            StripeCardDetails = string.IsNullOrEmpty(p.CardId) ? null : new { CardNumber = "XXXX XXXX XXXX " + p.CardLast4, CardType = p.CardBrand, Month = p.CardMonth, Year = p.CardYear, NameOnCard = p.NameOnCard, SecurityCode = "" },
        };
    }

    static void MapMoney(WebApplication app, DataStore db)
    {
        // #48 earnings of a date window (a week): totals, per day, per delivery, payouts
        app.MapPost(A + "MobileDashboard/DriverEarning", async (HttpRequest r) =>
        {
            var b = await Body(r);
            return Authed(r, db, d =>
            {
                if (I(b, "DriverId") != 0 && I(b, "DriverId") != d.Driverid) return Fail("notallowed", "The request names another driver.", null, 403);
                var from = ParseDate(S(b, "fromdate")) ?? DateTime.Today.AddDays(-(((int)DateTime.Today.DayOfWeek + 6) % 7));
                var to = ParseDate(S(b, "todate")) ?? from.AddDays(6);
                var all = DeliveredJobs(db, d);
                var inWeek = all.Where(x => x.At.Date >= from && x.At.Date <= to).ToList();
                var days = Enumerable.Range(0, (int)(to - from).TotalDays + 1).Select(i => from.AddDays(i)).Select(day =>
                {
                    var list = inWeek.Where(x => x.At.Date == day).OrderBy(x => x.At).ToList();
                    return new
                    {
                        TodayDate = day.ToString("yyyy-MM-ddT00:00:00"), DelCount = list.Count, DelTotalHours = (int)Math.Round(list.Sum(x => x.Hours)),
                        DelTotalMiles = list.Sum(x => x.Miles).ToString("0.0", CultureInfo.InvariantCulture), DelCurrency = "$",
                        DelAmount = list.Sum(x => x.Fee), DelTipAmount = list.Sum(x => x.Tip), DelExtraAmount = list.Sum(x => x.Extra),
                        DelTotalAmount = list.Sum(x => x.Fee + x.Tip + x.Extra), DelUnPaidAmount = 0.0,
                        StrDelAmount = Money(list.Sum(x => x.Fee)), StrDelTotalTipAmount = Money(list.Sum(x => x.Tip)),
                        StrDelExtraAmount = Money(list.Sum(x => x.Extra)), StrDelTotalAmount = Money(list.Sum(x => x.Fee + x.Tip + x.Extra)),
                        ColumnSeriesAvailable = list.Count > 0,
                        Deliveries = list.Select(x => new
                        {
                            PartnerName = db.Store(x.Job.StoreId)?.Name ?? "", BrandName = db.Store(x.Job.StoreId)?.BrandName ?? "",
                            DelDate = x.At.ToString("yyyy-MM-dd"), DelStartTime = x.At.ToString("yyyy-MM-ddTHH:mm:ss"),
                            DelMiles = x.Miles.ToString("0.0", CultureInfo.InvariantCulture), DelCurrency = "$",
                            DelAmount = x.Fee, DelTipAmount = x.Tip, DelExtraAmount = x.Extra, DelTotalAmount = x.Fee + x.Tip + x.Extra,
                            StrDelAmount = Money(x.Fee), StrDelTipAmount = Money(x.Tip), StrDelExtraAmount = Money(x.Extra), StrDelTotalAmount = Money(x.Fee + x.Tip + x.Extra),
                            StrDelTimeMiles = $"{x.At:h:mm tt} · {x.Miles.ToString("0.0", CultureInfo.InvariantCulture)} mi",
                        }).ToList(),
                    };
                }).ToList();
                double fee = inWeek.Sum(x => x.Fee), tip = inWeek.Sum(x => x.Tip), extra = inWeek.Sum(x => x.Extra), unpaid = Math.Max(0, Unpaid(db, d));
                var p = d.Payout;
                return Ok(new
                {
                    WeekStartDate = from.ToString("yyyy-MM-ddT00:00:00"), WeekEndDate = to.ToString("yyyy-MM-ddT00:00:00"),
                    WeekTitle = $"{from.ToString("MMM dd", CultureInfo.InvariantCulture)} - {to.ToString("MMM dd", CultureInfo.InvariantCulture)}",
                    WeekDataAvailable = inWeek.Count > 0, PreviousEarningPresent = all.Any(x => x.At.Date < from),
                    DelCount = inWeek.Count, DelTotalHours = (int)Math.Round(inWeek.Sum(x => x.Hours)),
                    DelTotalMiles = inWeek.Sum(x => x.Miles).ToString("0.0", CultureInfo.InvariantCulture), DelCurrency = "$",
                    DelTotalAmount = fee + tip + extra, DelUnPaidAmount = unpaid,
                    StrDelAmount = Money(fee), StrDelTipAmount = Money(tip), StrDelTotalTipAmount = Money(tip), StrDelExtraAmount = Money(extra),
                    StrDelTotalAmount = Money(fee + tip + extra), StrDelUnPaidAmount = unpaid.ToString("0.00", CultureInfo.InvariantCulture),   // the app puts DelCurrency before it
                    CashOutEnable = db.Config("CashOutEnable", "true") == "true", StripePayoutEnable = !string.IsNullOrEmpty(p.StripeAccountId),
                    SetupPaymentDone = !string.IsNullOrEmpty(p.StripeAccountId) && (!string.IsNullOrEmpty(p.BankId) || !string.IsNullOrEmpty(p.CardId)),
                    PayoutList = d.Payouts.Where(x => x.PayOutDateTime.ToLocalTime().Date >= from && x.PayOutDateTime.ToLocalTime().Date <= to).Select(PayoutJson).ToList(),
                    Deliveries = days,
                });
            });
        });

        // #49 instant payout of the unpaid balance to the debit card, once a day, with the configured fee
        app.MapPost(A + "PaymentInformation/InstantPayout/{id:int}", (HttpRequest r, int id) => Authed(r, db, d =>
        {
            if (string.IsNullOrEmpty(d.Payout.CardId)) return Fail("nodebitcard", "Please add a debit card to cash out.");
            if (d.Payouts.Any(p => p.PayOutDateTime.ToLocalTime().Date == DateTime.Today)) return Fail("cashoutoncedaily", "You can cash out once a day.");
            var unpaid = Unpaid(db, d);
            var fee = Num(db.Config("InstantPayoutFee", "0"));
            if (unpaid <= fee) return Fail("nobalance", "There is no balance to cash out.");
            var p = new PayoutRecord
            {
                PayoutId = "po_" + db.NextId(), Amount = Math.Round(unpaid - fee, 2), Fee = fee, PayOutDateTime = DateTime.UtcNow, Status = "in_transit",
                PayOutInfo = $"Instant payout to {d.Payout.CardBrand} •••• {d.Payout.CardLast4}",
            };
            d.Payouts.Add(p);
            db.Log($"payout driver={d.Driverid} amount={p.Amount} fee={p.Fee}");
            return Ok(PayoutJson(p), $"Your cash out of {Money(p.Amount)} is on its way.");
        }, id));

        // #50/#51 earning reports (daily and weekly) from delivered jobs
        object Report(DriverData d, bool weekly) => DeliveredJobs(db, d)
            .GroupBy(x => weekly ? x.At.Date.AddDays(-(((int)x.At.DayOfWeek + 6) % 7)) : x.At.Date).OrderByDescending(g => g.Key)
            .Select((g, i) => new
            {
                Id = i + 1, StartDate = g.Key.ToString("yyyy-MM-ddT00:00:00"), EndDate = g.Key.AddDays(weekly ? 6 : 0).ToString("yyyy-MM-ddT00:00:00"),
                Earned = g.Sum(x => x.Fee + x.Tip + x.Extra).ToString("0.00", CultureInfo.InvariantCulture), StrEarned = Money(g.Sum(x => x.Fee + x.Tip + x.Extra)),
                StrEarningDate = weekly ? $"{g.Key:MMM dd} - {g.Key.AddDays(6):MMM dd}" : g.Key.ToString("MMM dd, yyyy", CultureInfo.InvariantCulture),
            }).ToList();
        app.MapPost(A + "Report/EarningReport", (HttpRequest r) => Authed(r, db, d => Ok(new { Daily = Report(d, false), Weekly = Report(d, true) })));
        app.MapPost(A + "Report/HistorySummary", (HttpRequest r) => Authed(r, db, d => Ok(Report(d, false))));

        // #52/#53 payout account details
        app.MapGet(A + "PaymentInformation/GetDriverStripeAccountDetails/{id:int}", (HttpRequest r, int id) => Authed(r, db, d => Ok(StripeJson(db, d)), id));
        app.MapGet(A + "PaymentInformation/GetDriverForStripeNotification/{id:int}", (HttpRequest r, int id) => Authed(r, db, d => Ok(StripeJson(db, d)), id));

        // #54 payout account from a Stripe account token
        app.MapPost(A + "PaymentInformation/AddAccount", async (HttpRequest r) =>
        {
            var b = await Body(r);
            return Authed(r, db, d =>
            {
                if (I(b, "DriverId") != 0 && I(b, "DriverId") != d.Driverid) return Fail("notallowed", "The request names another driver.", null, 403);
                if (!db.StripeTokens.TryGetValue(S(b, "AccounToken"), out var tok) || tok.Type != "account")
                    return Fail("invalidaccounttoken", "The account token is not valid.");
                var p = d.Payout;
                var isNew = string.IsNullOrEmpty(p.StripeAccountId);
                if (!isNew && !string.IsNullOrEmpty(S(b, "AccounId")) && S(b, "AccounId") != p.StripeAccountId) return Fail("accountnotfound", "This payout account is not yours.");
                tok.Used = true;
                p.AccountToken = tok.Id;
                if (isNew) { p.StripeAccountId = "acct_" + db.NextId(); p.VerificationStatus = "unverified"; }
                tok.Fields.TryGetValue("account[individual][first_name]", out var fn);
                tok.Fields.TryGetValue("account[individual][last_name]", out var ln);
                p.FirstName = fn ?? p.FirstName; p.LastName = ln ?? p.LastName;
                p.AccountHolderName = S(b, "AccountHolderName"); p.SSNLast4 = S(b, "SSNLast4"); p.DateOfBirth = S(b, "DateOfBirth");
                p.AddressLine1 = S(b, "AddressLine1"); p.AddressLine2 = S(b, "AddressLine2"); p.City = S(b, "City"); p.State = S(b, "State"); p.Zip = S(b, "Zip");
                return Ok(p.StripeAccountId, isNew ? "Your payout account has been created." : "Your payout account has been updated.");
            });
        });

        // #55 bank account from a Stripe bank token
        app.MapPost(A + "PaymentInformation/AddBankInfo/{id:int}", async (HttpRequest r, int id) =>
        {
            var b = await Body(r);
            return Authed(r, db, d =>
            {
                if (string.IsNullOrEmpty(d.Payout.StripeAccountId)) return Fail("noaccount", "Please set up your payout account first.");
                if (!db.StripeTokens.TryGetValue(S(b, "BankToken"), out var tok) || tok.Type != "bank_account") return Fail("invalidbanktoken", "The bank token is not valid.");
                tok.Used = true;
                var p = d.Payout;
                p.BankToken = tok.Id; p.BankId = "ba_" + db.NextId(); p.BankLast4 = tok.Last4; p.RoutingNumber = tok.RoutingNumber;
                p.BankHolderName = string.IsNullOrEmpty(S(b, "AccountHolderName")) ? tok.HolderName : S(b, "AccountHolderName"); p.BankName = "STRIPE TEST BANK";
                return Ok(StripeJson(db, d), "Your bank account has been saved.");
            }, id);
        });

        // #56 debit card from a Stripe card token (debit cards only)
        app.MapPost(A + "PaymentInformation/AddDebitCardInfo/{id:int}", async (HttpRequest r, int id) =>
        {
            var b = await Body(r);
            return Authed(r, db, d =>
            {
                if (string.IsNullOrEmpty(d.Payout.StripeAccountId)) return Fail("noaccount", "Please set up your payout account first.");
                if (!db.StripeTokens.TryGetValue(S(b, "DebitCardToken"), out var tok) || tok.Type != "card") return Fail("invalidcardtoken", "The card token is not valid.");
                if (tok.Fields.TryGetValue("funding", out var funding) && funding != "debit")
                    return Fail("cardnotallowedinstantpay", "This card cannot receive instant payouts. Please use a debit card.");
                tok.Used = true;
                var p = d.Payout;
                p.CardToken = tok.Id; p.CardId = "card_" + db.NextId(); p.CardLast4 = tok.Last4; p.CardBrand = tok.Brand;
                p.CardMonth = tok.ExpMonth; p.CardYear = tok.ExpYear; p.NameOnCard = S(b, "NameOnCard");
                return Ok(StripeJson(db, d), "Your debit card has been saved.");
            }, id);
        });

        // #57 read back
        app.MapGet(A + "PaymentInformation/GetBankInfo/{id:int}", (HttpRequest r, int id) => Authed(r, db, d => string.IsNullOrEmpty(d.Payout.BankId)
            ? Fail("nobankaccount", "No bank account has been added.")
            : Ok(new { AcccountId = d.Payout.StripeAccountId, AccountHolderName = d.Payout.BankHolderName, AccountNumber = "XXXXX" + d.Payout.BankLast4, ConfirmAccountNumber = "", RoutingNumber = d.Payout.RoutingNumber, BankId = d.Payout.BankId, BankToken = d.Payout.BankToken }), id));
        app.MapGet(A + "PaymentInformation/GetDebitCardInfo/{id:int}", (HttpRequest r, int id) => Authed(r, db, d => string.IsNullOrEmpty(d.Payout.CardId)
            ? Fail("nodebitcard", "No debit card has been added.")
            : Ok(new { NameOnCard = d.Payout.NameOnCard, DebitCardToken = d.Payout.CardToken }), id));
        app.MapGet(A + "PaymentInformation/GetBankDetailsValidationStatus/{id:int}", (HttpRequest r, int id) => Authed(r, db, d =>
            Ok(!string.IsNullOrEmpty(d.Payout.StripeAccountId) && d.Payout.VerificationStatus == "verified" && (!string.IsNullOrEmpty(d.Payout.BankId) || !string.IsNullOrEmpty(d.Payout.CardId))), id));

        // #58 identity document for the payout account (multipart PUT); the account becomes verified
        app.MapPut(A + "PaymentInformation/UploadVerificationDocument/{id:int}", async (HttpRequest r, int id) =>
        {
            var form = await r.ReadFormAsync();
            var file = form.Files["file"];
            var bytes = file == null ? Array.Empty<byte>() : await ReadAll(file);
            return Authed(r, db, d =>
            {
                if (bytes.Length == 0) return Fail("filerequired", "No document was sent.");
                var path = StoreImage(db, d.Driverid, "document", file!.FileName, bytes);
                if (form.ContainsKey("orderid"))
                    return Ok(path, "Proof uploaded.");    // the app also posts order proofs here
                if (string.IsNullOrEmpty(d.Payout.StripeAccountId)) return Fail("noaccount", "Please set up your payout account first.");
                d.Payout.HasDocument = true; d.Payout.VerificationStatus = "verified";
                return Ok(path, "Your document has been uploaded.");
            }, id);
        });
    }
}
