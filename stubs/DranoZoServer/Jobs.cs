// Stand-in for the DranoZo driver backend: jobs (deliveries) and their orders, the event state machine
// the app drives, beacon events, proof uploads and the driver's fees for a job.
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace DranoZoServer;

public static partial class Program
{
    static readonly string[] OpenOrder = { "confirmed", "out_for_delivery", "order_Ongoing" };

    static object OrderJson(DataStore db, JobData j, OrderData o, StoreData s)
    {
        var merchantAddress = new { address1 = s.Address1, address2 = s.Address2, city = s.City, state = s.State, zipcode = s.Zip, country_code = "US" };
        var dropAddress = new { address1 = o.Address1, address2 = o.Address2, city = o.City, state = o.State, zipcode = o.Zip, country_code = "US" };
        var notes = string.IsNullOrEmpty(o.Notes) ? new List<object>() : new List<object> { new { key = "delivery_instructions", value = o.Notes } };
        return new
        {
            Id = o.OrderId.ToString(), OrderId = o.OrderId, partner_order_id = o.PartnerOrderId, parent_partner_order_id = "",
            Cold_chain_compliance = o.ColdChain ? "Yes" : "No", Contains_alcohol = o.ContainsAlcohol ? "Yes" : "No", Priority = o.Priority, Market = s.City,
            Status = new { name = o.Status },
            Merchant = new
            {
                name = s.Name, code = s.Code, id = s.StoreId.ToString(), location_type = s.LocationType, location_id = s.StoreId.ToString(), address = merchantAddress,
                notes = string.IsNullOrEmpty(s.Notes) ? new List<object>() : new List<object> { new { key = "pickup_instructions", value = s.Notes } },
            },
            Customer = new { Id = "C" + o.OrderId, first_name = o.FirstName, last_name = o.LastName, phone = o.Phone, MaskPhone = o.Phone, email = o.Email },
            Delivery_Information = new
            {
                customer = new { first_name = o.FirstName, last_name = o.LastName }, address = dropAddress,
                delivery_window = new { start_at = Utc(j.JobStart!.Value), duration = ((int)(j.JobEnd!.Value - j.JobStart.Value).TotalMinutes).ToString(), end_at = Utc(j.JobEnd.Value) },
                notes,
            },
            jobId = j.JobId.ToString(),
            Dropoff_address = o.FullAddress, Dropoff_address_navigation = o.FullAddress,
            Dropoff_latitude = F(o.Latitude), Dropoff_longitude = F(o.Longitude),
            Pickup_address = s.FullAddress, Pickup_address_navigation = s.FullAddress,
            Pickup_latitude = F(s.Latitude), Pickup_longitude = F(s.Longitude),
            PickupItems = JsonSerializer.Serialize(o.Items, Out),
            Brand_name = s.BrandName, PeakHourBonus = F(j.PeakHourBonus), Customer_sign = o.CustomerSign,
            Return_Notes = string.IsNullOrEmpty(o.ReturnReason) ? new List<object>() : new List<object> { new { key = "return_reason", value = o.ReturnReason } },
            Guarantee_rate = F(j.GuaranteeRate),
            CustomerUnavailableWorkflow = s.CustomerUnavailableWorkflow, CustomerRefusedDeliveryWorkflow = s.CustomerRefusedDeliveryWorkflow, CustomerIsNotOverLegalAgeWorkflow = o.ContainsAlcohol ? "1" : "0",
            ShowCateringOrderPopup = j.OrderPartnerType == "catering", OrderPartnerType = j.OrderPartnerType,
            IsContactLessOrder = o.ContactLess, ContactLessDeliveryMessage = o.ContactLess ? "Leave the order at the door and take a photo." : "",
            AlertTextMessageForRemovedDriver = "You have been removed from this delivery.",
        };
    }

    static object JobJson(DataStore db, JobData j, int index)
    {
        var s = db.Store(j.StoreId)!;
        return new
        {
            JobId = j.JobId.ToString(), JobStart = Utc(j.JobStart!.Value), JobEnd = Utc(j.JobEnd!.Value), JobStatus = j.JobStatus,
            OrderCount = j.Orders.Count.ToString(), PickUpAddress = s.FullAddress, GuaranteeRate = F(j.GuaranteeRate),
            PeakHourBonus = F(j.PeakHourBonus), isspecialdelivery = j.IsSpecialDelivery, JobIndex = (index + 1).ToString(), JobButtonAccept = "",
            Settings = db.Seed.JobSettings,
            Orders = j.Orders.Select(o => OrderJson(db, j, o, s)).ToList(),
        };
    }

    static double JobMiles(DataStore db, JobData j)
    {
        var s = db.Store(j.StoreId)!;
        double km = 0, lat = s.Latitude, lon = s.Longitude;
        foreach (var o in j.Orders) { km += Km(lat, lon, o.Latitude, o.Longitude); lat = o.Latitude; lon = o.Longitude; }
        return km * 0.621371;
    }

    /// <summary>What the driver earns for an order: delivered orders pay fee, tip and extra; returned
    /// or closed orders pay the fee only.</summary>
    static (double Fee, double Tip, double Extra) OrderPay(OrderData o) => o.Status switch
    {
        "delivered" => (o.Fee, o.Tip, o.Extra),
        "returned" or "closed" => (o.Fee, 0, 0),
        _ => (0, 0, 0),
    };

    static (double Fee, double Tip, double Extra) JobPay(JobData j)
    {
        double fee = 0, tip = 0, extra = 0;
        foreach (var o in j.Orders) { var p = OrderPay(o); fee += p.Fee; tip += p.Tip; extra += p.Extra; }
        if (fee > 0) { fee = Math.Max(fee, j.GuaranteeRate); extra += j.PeakHourBonus; }
        return (fee, tip, extra);
    }

    static object FeeJson(DataStore db, JobData j)
    {
        var (fee, tip, extra) = JobPay(j);
        return new
        {
            DeliveryFee = fee, MileageFee = 0, OtherFee = 0, ReturnFee = 0, PeakHourBonus = j.PeakHourBonus, OrderCount = j.Orders.Count,
            TotalTip = tip, TotalEarned = Money(fee + tip + extra), BaseRate = fee, GuaranteeRate = j.GuaranteeRate, ExtraRate = extra,
            TipPaid = tip, TipToBePaid = 0, IsBatchProcessed = false, IsTipProcessed = false, MileageRate = 0, CurrencySymbol = "$",
            MobileDeliveryEarning = Money(fee), MobileTips = Money(tip), MobileExtras = Money(extra),
        };
    }

    static object EventJson(DataStore db, JsonNode ev, JobData? j, OrderData? o, long eventId, string cancelledBy = "")
    {
        // distance and time from the driver's position to where the event leads
        double lat = Num(S(ev, "Latitude")), lon = Num(S(ev, "Longitude"));
        var name = S(ev, "EventName");
        string distance = "", duration = ""; int durationValue = 0; DateTime eta = DateTime.UtcNow;
        if (j != null && (lat != 0 || lon != 0))
        {
            var s = db.Store(j.StoreId)!;
            (double tl, double tn) = name.Contains("pickup") || name.Contains("return") || name.Contains("Return") || o == null ? (s.Latitude, s.Longitude) : (o.Latitude, o.Longitude);
            var km = Km(lat, lon, tl, tn);
            durationValue = Seconds(db, km);
            distance = ((int)Math.Round(km * 1000)).ToString();
            duration = $"{Math.Max(1, (int)Math.Round(durationValue / 60.0))} mins";
            eta = DateTime.UtcNow.AddSeconds(durationValue);
        }
        var masks = j?.Orders.Select(x => new { OrderId = x.OrderId.ToString(), CustomerNumber = x.Phone }).ToList();
        return new
        {
            EventId = eventId, EventName = name, JobId = j?.JobId ?? I(ev, "JobId"), DriverId = I(ev, "DriverId"), OrderId = o?.OrderId ?? 0,
            ExceptionalEvent = S(ev, "ExceptionalEvent"), EventDatetime = S(ev, "EventDatetime"), Latitude = S(ev, "Latitude"), Longitude = S(ev, "Longitude"),
            Distance = distance, Duration = duration, OrderCount = (j?.Orders.Count ?? 0).ToString(),
            JobStatus = j?.JobStatus ?? "", OrderStatus = o?.Status ?? "", DriverReplaced = cancelledBy == "removed_driver" ? JsonSerializer.Serialize(new { Status = true, Message = "You have been removed from this delivery." }, Out) : "",
            CustomerMaskNumbers = masks == null ? "" : JsonSerializer.Serialize(masks, Out), IsEventFired = true,
            JobFee = j != null && j.JobStatus == "delivered" ? FeeJson(db, j) : null,
            Eta = Utc(eta), DurationValue = durationValue, CancelledBy = string.IsNullOrEmpty(cancelledBy) ? j?.CancelledBy ?? "" : cancelledBy,
        };
    }

    static void Release(JobData j, DriverData d)
    {
        j.DriverId = null; j.JobStatus = "new"; j.ArrivedAtStore = false; j.ConfirmedAt = null;
        foreach (var o in j.Orders) o.Status = "new";
        d.DeclinedJobs.Add(j.JobId);
    }

    /// <summary>Applies one job/order event for a driver. Refused events answer Status false with the
    /// job's and order's current status in Result, as the app expects.</summary>
    static IResult ApplyEvent(DataStore db, DriverData d, JsonNode ev)
    {
        var name = S(ev, "EventName");
        var j = db.Job(I(ev, "JobId"));
        long eventId = db.NextId();
        if (j == null) return Fail("jobnotfound", "This delivery does not exist.");
        var orderId = I(ev, "OrderId");
        var o = orderId == 0 ? null : j.Orders.FirstOrDefault(x => x.OrderId == orderId);
        if (orderId != 0 && o == null) return Fail("ordernotfound", "This order is not part of the delivery.", EventJson(db, ev, j, null, eventId));
        IResult Refuse(string code, string msg, string cancelledBy = "") => Fail(code, msg, EventJson(db, ev, j, o, eventId, cancelledBy));
        IResult Done(string message = "")
        {
            db.JobEvents.Add(new Dictionary<string, object?>
            {
                ["EventId"] = eventId, ["EventName"] = name, ["JobId"] = j.JobId, ["OrderId"] = orderId, ["DriverId"] = d.Driverid,
                ["ExceptionalEvent"] = S(ev, "ExceptionalEvent"), ["EventDatetime"] = S(ev, "EventDatetime"),
                ["JobStatus"] = j.JobStatus, ["OrderStatus"] = o?.Status ?? "",
            });
            db.Log($"event {name} job={j.JobId} order={orderId} driver={d.Driverid} -> job {j.JobStatus}{(o == null ? "" : ", order " + o.Status)}");
            return Ok(EventJson(db, ev, j, o, eventId), message);
        }
        bool OrderIn(params string[] states) => o != null && states.Contains(o.Status);

        if (j.JobStatus == "cancelled")
            return Refuse("jobcancelled", "This delivery has been cancelled.");
        var declines = new[] { "rejected_by_driver", "rejected", "declined", "missed", "timeout", "ignored" };
        if (name == "confirmed")
        {
            if (j.DriverId == d.Driverid) return Done("Delivery already accepted.");
            if (j.DriverId != null) return Refuse("deliveryalreadyaccepted", "This delivery has already been accepted by another driver.");
            if (j.JobStatus != "new") return Refuse("deliverynotavailable", "This delivery is no longer available.");
            if (j.JobEnd < DateTime.UtcNow) return Refuse("deliveryexpired", "This delivery has expired.");
            j.DriverId = d.Driverid; j.JobStatus = "confirmed"; j.ConfirmedAt = DateTime.UtcNow;
            foreach (var x in j.Orders.Where(x => x.Status == "new")) x.Status = "confirmed";
            d.AcceptedCount++;
            return Done("Delivery accepted.");
        }
        if (declines.Contains(name))
        {
            if (j.DriverId != null && j.DriverId != d.Driverid) return Refuse("deliveryalreadyaccepted", "This delivery has already been accepted by another driver.");
            if (j.DriverId == d.Driverid) return Refuse("invalidevent", "An accepted delivery cannot be declined; cancel the pickup instead.");
            d.DeclinedJobs.Add(j.JobId); d.RejectedCount++;
            return Done();
        }
        if (j.DriverId != d.Driverid)
            return j.DriverId == null ? Refuse("deliverynotaccepted", "This delivery has not been accepted by you.")
                                      : Refuse("removed_driver", "You have been removed from this delivery.", "removed_driver");

        switch (name)
        {
            case "driver_cancelled_pickup":
            case "pickup_not_ready":
                if (j.JobStatus != "confirmed") return Refuse("invalidevent", "The pickup can no longer be cancelled.");
                j.PickupNotReadyReason = name == "pickup_not_ready" ? S(ev, "ExceptionalEvent") : "";
                Release(j, d);
                return Done();
            case "enroute_to_pickup":
            case "geofence_atpickup":
                return j.JobStatus == "confirmed" ? Done() : Refuse("invalidevent", "The delivery is not waiting for pickup.");
            case "arrived_at_store":
                if (j.JobStatus != "confirmed") return Refuse("invalidevent", "The delivery is not waiting for pickup.");
                j.ArrivedAtStore = true;
                if (o != null) o.Parkingslot = S(ev, "Parkingslot");
                return Done();
            case "out_for_delivery":
            case "orderpicked":
                if (j.JobStatus == "out_for_delivery") return Done();
                if (j.JobStatus != "confirmed") return Refuse("invalidevent", "The delivery cannot be picked up now.");
                j.JobStatus = "out_for_delivery"; j.PickedAt = DateTime.UtcNow;
                foreach (var x in j.Orders.Where(x => x.Status == "confirmed")) x.Status = "out_for_delivery";
                return Done();
            case "enroute_to_delivery":
            case "geofence_customer_dropoff":
            case "delaynotification":
            case "early_delivery_prevented":
            case "early_delivery_allowed":
                if (j.JobStatus != "out_for_delivery") return Refuse("invalidevent", "The delivery is not on its way.");
                if (o != null && !OrderIn("out_for_delivery", "order_Ongoing", "delivered")) return Refuse("invalidevent", "The order is not on its way.");
                return Done();
            case "delivery_proof_uploaded":   // a drop-off's or a return's proof, sent after the order's own event
                if (j.JobStatus is not ("out_for_delivery" or "delivered")) return Refuse("invalidevent", "The delivery is not on its way.");
                if (o != null && !OrderIn("out_for_delivery", "order_Ongoing", "delivered", "return_at_store", "returned")) return Refuse("invalidevent", "The order is not on its way.");
                return Done();
            case "at_dropoff":
                if (!OrderIn("out_for_delivery", "order_Ongoing")) return Refuse("invalidevent", "The order is not on its way.");
                o!.Status = "order_Ongoing";
                return Done();
            case "customer_refused":
                if (!OrderIn("out_for_delivery", "order_Ongoing")) return Refuse("invalidevent", "The order is not on its way.");
                o!.Status = "customer_refused"; o.ReturnReason = S(ev, "ExceptionalEvent");
                return Done();
            case "close_order":
                if (!OrderIn("confirmed", "out_for_delivery", "order_Ongoing", "customer_refused")) return Refuse("invalidevent", "The order cannot be closed now.");
                o!.Status = "closed"; o.ReturnReason = S(ev, "ExceptionalEvent");
                return Done();
            case "delivered":
                if (o != null)
                {
                    if (o.Status == "delivered") return Refuse("orderalreadydelivered", "This order has already been delivered.");
                    if (!OrderIn("out_for_delivery", "order_Ongoing")) return Refuse("invalidevent", "The order is not on its way.");
                    o.Status = "delivered"; o.DeliveredAt = DateTime.UtcNow;
                    o.ReceiverDetails = S(ev, "ReceiverDetails"); o.Parkingslot = S(ev, "Parkingslot");
                    return Done("Order delivered.");
                }
                if (j.JobStatus == "delivered") return Refuse("jobalreadydelivered", "This delivery has already been completed.");
                if (j.JobStatus != "out_for_delivery") return Refuse("invalidevent", "The delivery is not on its way.");
                if (j.Orders.Any(x => OpenOrder.Contains(x.Status))) return Refuse("orderspending", "Some orders of this delivery are not delivered yet.");
                j.JobStatus = "delivered"; j.DeliveredAt = DateTime.UtcNow;
                return Done("Delivery completed.");
            case "return_started":
                if (!OrderIn("out_for_delivery", "order_Ongoing", "customer_refused")) return Refuse("invalidevent", "This order cannot be returned now.");
                o!.Status = "ReturnOrder"; o.ReturnReason = string.IsNullOrEmpty(S(ev, "ExceptionalEvent")) ? o.ReturnReason : S(ev, "ExceptionalEvent");
                return Done();
            case "return_enroute_to_store":
            case "geofence_atReturn":
                if (o != null && !OrderIn("ReturnOrder", "return_at_store")) return Refuse("invalidevent", "The order is not being returned.");
                if (o == null && !j.Orders.Any(x => x.Status is "ReturnOrder" or "return_at_store")) return Refuse("invalidevent", "No order is being returned.");
                return Done();
            case "return_at_store":
                if (!OrderIn("ReturnOrder", "return_at_store")) return Refuse("invalidevent", "The order is not being returned.");
                o!.Status = "return_at_store"; o.Parkingslot = S(ev, "Parkingslot");
                return Done();
            case "return_delivered":
                if (!OrderIn("ReturnOrder", "return_at_store")) return Refuse("invalidevent", "The order is not being returned.");
                o!.Status = "returned"; o.DeliveredAt = DateTime.UtcNow;
                if (!string.IsNullOrEmpty(S(ev, "ExceptionalEvent"))) o.ReturnReason = S(ev, "ExceptionalEvent");
                return Done("Order returned to the store.");
            case "abnormaltermination":
            case "app_recovered_from_crash":
            case "order_expired":
            case "driver_replaced":
                return Done();
            default:
                return Refuse("invalidevent", $"Unknown event '{name}'.");
        }
    }

    static void MapJobs(WebApplication app, DataStore db)
    {
        // #35/#36 the driver's job list: open jobs near the driver in the driver's areas, and the
        // driver's own jobs that are not finished
        app.MapGet(A + "Jobs/GetJobByDriverId/{id:int}/{lat}/{lon}", (HttpRequest r, int id, string lat, string lon) => Authed(r, db, d =>
        {
            double la = Num(lat), lo = Num(lon);
            if (la != 0 || lo != 0) { d.Latitude = la; d.Longitude = lo; }
            var radius = Num(db.Config("JobSearchRadiusKm", "50"));
            var now = DateTime.UtcNow;
            var jobs = db.Jobs.Where(j =>
                (j.DriverId == d.Driverid && (j.JobStatus == "confirmed" || j.JobStatus == "out_for_delivery")) ||
                (j.DriverId == null && j.JobStatus == "new" && j.JobEnd > now && !d.DeclinedJobs.Contains(j.JobId) &&
                 db.Store(j.StoreId) is { } s && (la == 0 && lo == 0 || Km(la, lo, s.Latitude, s.Longitude) <= radius)))
                .OrderBy(j => j.JobStart).ToList();
            var polygons = d.Areas.Select(a => db.Area(a)).Where(a => a != null && a.Polygon.Count > 2).Select(a => new
            {
                StrokeColor = "#007AD1", FillColor = "#660095FF", BusyStrokeColor = "#FF0000", BusyFillColor = "#66B92B00",
                SelectBusyStrokeColor = "#FF0000", SelectBusyFillColor = "#CCB92B00", SelectFillColor = "#CC0095FF", SelectStrokeColor = "#0095FF",
                ZoneName = a!.AreaName, StrokeWidth = 1.0, IsBusy = false,
                Geopath = a.Polygon.Select(p => new { Latitude = p[0], Longitude = p[1] }).ToList(),
            }).ToList();
            return Ok(new
            {
                Deliveries = jobs.Select((j, i) => JobJson(db, j, i)).ToList(), IsDriverOnline = d.Online, Polygons = polygons,
                RefreshDeliveryListMinute = (int)Num(db.Config("RefreshDeliveryList", "0")), ExtraInfo = "",
            });
        }, id));

        // #37 one job
        app.MapGet(A + "Jobs/{jobId:int}", (HttpRequest r, int jobId) => Authed(r, db, d =>
        {
            var j = db.Job(jobId);
            if (j == null) return Fail("jobnotfound", "This delivery does not exist.");
            if (j.DriverId != null && j.DriverId != d.Driverid) return Fail("deliveryalreadyaccepted", "This delivery has been accepted by another driver.");
            return Ok(JobJson(db, j, 0));
        }));

        // #38/#39 job and order events (events host)
        app.MapPost(A + "Event", async (HttpRequest r) =>
        {
            var b = await Body(r);
            return Authed(r, db, d => I(b, "DriverId") != 0 && I(b, "DriverId") != d.Driverid
                ? Fail("notallowed", "The event names another driver.", null, 403) : ApplyEvent(db, d, b));
        });

        // #40 beacon events: one per order in progress, answered with distance and time to the target
        app.MapPost(A + "event/BeconEvents", async (HttpRequest r) =>
        {
            var b = await Body(r);
            return Authed(r, db, d =>
            {
                var list = new List<object>();
                foreach (var ev in b["JobEvents"] as JsonArray ?? new JsonArray())
                {
                    if (ev == null) continue;
                    var res = ApplyEvent(db, d, ev);
                    var j = db.Job(I(ev, "JobId"));
                    var o = j?.Orders.FirstOrDefault(x => x.OrderId == I(ev, "OrderId"));
                    list.Add(EventJson(db, ev, j, o, db.NextId()));
                }
                return Ok(list);
            });
        });

        // #41 proof photos and signatures for an order
        app.MapPost(A + "Jobs/uploadproof", async (HttpRequest r) =>
        {
            var form = await r.ReadFormAsync();
            var file = form.Files["file"];
            var bytes = file == null ? Array.Empty<byte>() : await ReadAll(file);
            return Authed(r, db, d =>
            {
                var j = db.Job((int)Num(form["jobid"].ToString()));
                if (j == null || j.DriverId != d.Driverid) return Fail("jobnotfound", "This delivery is not yours.");
                var orderId = (int)Num(form["orderid"].ToString());
                var o = j.Orders.FirstOrDefault(x => x.OrderId == orderId) ?? (orderId == 0 ? j.Orders.FirstOrDefault() : null);
                if (o == null) return Fail("ordernotfound", "This order is not part of the delivery.");
                if (bytes.Length == 0) return Fail("filerequired", "No image was sent.");
                var path = StoreImage(db, d.Driverid, "proof" + form["type"], file!.FileName, bytes);
                o.Proofs.Add($"{form["type"]}:{path}");
                if (form["rating"].ToString() != "") o.Rating = form["rating"].ToString();
                if (form["remarks"].ToString() != "") o.Remarks = form["remarks"].ToString();
                return Ok(path, "Proof uploaded.");
            });
        });

        // #42 the driver's fees for a job
        app.MapGet(A + "Jobs/GetDriverFeesFromJobId/{jobId:int}", (HttpRequest r, int jobId) => Authed(r, db, d =>
        {
            var j = db.Job(jobId);
            if (j == null || j.DriverId != d.Driverid) return Fail("jobnotfound", "This delivery is not yours.");
            var (fee, tip, extra) = JobPay(j);
            return Ok(new { DeliveryFee = (int)Math.Round(fee), TotalAmount = Money(fee + tip + extra), MobileDeliveryEarning = Money(fee), MobileTips = Money(tip), MobileExtras = Money(extra) });
        }));

        // the driver's next accepted job after a given order (feedback flow)
        app.MapGet(A + "Driver/GetNextDriverOrder", (HttpRequest r, string? phone, string? lastOrderId) => Authed(r, db, d =>
        {
            var last = (int)Num(lastOrderId ?? "");
            var next = db.Jobs.Where(j => j.DriverId == d.Driverid && j.JobStatus == "confirmed" && j.Orders.All(o => o.OrderId != last))
                .OrderBy(j => j.JobStart).Select(j => new
                {
                    JobId = j.JobId, OrderId = j.Orders.FirstOrDefault()?.OrderId ?? 0,
                    JobStartsIn = Math.Max(0, (int)(j.JobStart!.Value - DateTime.UtcNow).TotalMinutes).ToString(),
                }).ToList();
            return Ok(next);
        }));
        // driver's feedback on a job
        app.MapPost(A + "Jobs/Feedback", async (HttpRequest r) =>
        {
            var b = await Body(r);
            return Authed(r, db, d =>
            {
                var j = db.Job(I(b, "JobId"));
                if (j == null || j.DriverId != d.Driverid) return Fail("jobnotfound", "This delivery is not yours.");
                j.Feedback = b.ToJsonString();
                return Ok("", "Thank you for your feedback.");
            });
        });
        // the driver's acceptance record (payment deduction / restriction checks)
        app.MapGet(A + "Driver/InvoiceReportCheck", (HttpRequest r, string? phone) => Authed(r, db, d =>
        {
            int offered = d.AcceptedCount + d.RejectedCount;
            double rate = offered == 0 ? 100 : Math.Round(100.0 * d.AcceptedCount / offered, 1);
            double min = Num(db.Config("MinJobAcceptanceRate", "0"));
            var today = DateTime.UtcNow.Date;
            return Ok(new
            {
                JobAcceptanceRate = rate, DriverJobReportedToday = db.Jobs.Count(j => j.DriverId == d.Driverid && j.DeliveredAt?.Date == today),
                IsDriverRestricted = min > 0 && offered >= 5 && rate < min / 2, CanDriverAcceptPayment = !(min > 0 && offered >= 5 && rate < min),
                IsPaymentDeducted = false, IsPaymentDeductedFirstTime = false, IsDriverOnCancellationShift = false, IsDriverOnCancellationShiftFirstTime = false,
            });
        }));
    }
}
