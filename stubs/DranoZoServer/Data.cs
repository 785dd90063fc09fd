// Stand-in for the DranoZo driver backend (the "driverapi"/"eventsapi"/tracking hosts the app calls):
// the in-memory data it works on, loaded from a seed file (seed.json).
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace DranoZoServer;

public class Seed
{
    public string AppToken { get; set; } = "YOUR_APP_TOKEN";
    public int MinBuildNumber { get; set; }
    public string DownloadUrl { get; set; } = "";
    public Dictionary<string, string> Config { get; set; } = new();
    public JobSettingsData JobSettings { get; set; } = new();
    public List<StateData> States { get; set; } = new();
    public List<RegionData> Regions { get; set; } = new();
    public List<TimeZoneData> TimeZones { get; set; } = new();
    public List<ReturnReasonData> ReturnReasons { get; set; } = new();
    public List<string> VehicleTypes { get; set; } = new();
    public List<string> VehicleColors { get; set; } = new();
    public List<NotificationSettingData> NotificationSettings { get; set; } = new();
    public List<DriverData> Drivers { get; set; } = new();
    public List<StoreData> Stores { get; set; } = new();
    public List<JobData> Jobs { get; set; } = new();
    public List<SlotTemplate> SlotTemplates { get; set; } = new();
    public int SlotDays { get; set; } = 7;
}

public class StateData { public int StateId { get; set; } public string StateName { get; set; } = ""; public string StateDescription { get; set; } = ""; public string StateCountry { get; set; } = "US"; public string StateCode { get; set; } = ""; }
public class TimeZoneData { public int TimeZoneId { get; set; } public string TimeZoneName { get; set; } = ""; }
public class ReturnReasonData { public int ReturnReasonId { get; set; } public string Reason { get; set; } = ""; public string Language { get; set; } = "en"; public string DisplayText { get; set; } = ""; }
public class NotificationSettingData { public string Key { get; set; } = ""; public string Title { get; set; } = ""; public string Description { get; set; } = ""; public bool IsEnabled { get; set; } public bool IsReadOnly { get; set; } }

public class RegionData
{
    public long RegionId { get; set; }
    public string RegionName { get; set; } = "";
    public string TimeZoneName { get; set; } = "";
    public string BookingStartTime { get; set; } = "06:00:00";
    public string BookingEndTime { get; set; } = "22:00:00";
    public string Description { get; set; } = "";
    public List<AreaData> Areas { get; set; } = new();
}

public class AreaData
{
    public long Areaid { get; set; }
    public string AreaName { get; set; } = "";
    public string Description { get; set; } = "";
    public string Areatype { get; set; } = "city";
    public List<string> Zips { get; set; } = new();
    public List<double[]> Polygon { get; set; } = new();
}

public class VehicleData { public int Vehicleid { get; set; } public string Type { get; set; } = ""; public string Make { get; set; } = ""; public string Model { get; set; } = ""; public string Color { get; set; } = ""; public string Licenseplatenumber { get; set; } = ""; }

public class DriverData
{
    public int Driverid { get; set; }
    public string FirstName { get; set; } = "";
    public string LastName { get; set; } = "";
    public string Email { get; set; } = "";
    public string Password { get; set; } = "";
    public string MobileNo { get; set; } = "";
    public string Status { get; set; } = "active";
    public string Address { get; set; } = "";
    public string Address1 { get; set; } = "";
    public string City { get; set; } = "";
    public string State { get; set; } = "";
    public string Zip { get; set; } = "";
    public string Gender { get; set; } = "";
    public string DateOfBirth { get; set; } = "";
    public string Ssno { get; set; } = "";
    public string DriverLicenseNo { get; set; } = "";
    public string LicenseValidTill { get; set; } = "";
    public string LicenseIssuedBy { get; set; } = "";
    public string EmergencyContactName { get; set; } = "";
    public string EmergencyContactNo { get; set; } = "";
    public string DriverRatings { get; set; } = "5";
    public string TimeZoneName { get; set; } = "";
    public string CountryCode { get; set; } = "US";
    public string DriverType { get; set; } = "contractor";
    public string AgentCode { get; set; } = "";
    public string ApplicationFlow { get; set; } = "StoreDashboard";
    public bool LogsEnabled { get; set; } = true;
    public long RegionId { get; set; }
    public List<long> Areas { get; set; } = new();
    public List<VehicleData> Vehicles { get; set; } = new();
    // run-time state
    public string CurrentStatus { get; set; } = "available";
    public bool Online { get; set; }
    public double Latitude { get; set; }
    public double Longitude { get; set; }
    public string ProfileImage { get; set; } = "";
    public string PendingMobileNo { get; set; } = "";
    public DateTime? CateringPopupLastSeen { get; set; }
    public Dictionary<string, bool> Notifications { get; set; } = new();
    public PayoutSetup Payout { get; set; } = new();
    public List<PayoutRecord> Payouts { get; set; } = new();
    public HashSet<int> DeclinedJobs { get; set; } = new();
    public int AcceptedCount { get; set; }
    public int RejectedCount { get; set; }
    public string FullName => (FirstName + " " + LastName).Trim();
}

public class PayoutSetup
{
    public string StripeAccountId { get; set; } = "";
    public string AccountToken { get; set; } = "";
    public string VerificationStatus { get; set; } = "";
    public string AccountHolderName { get; set; } = "";
    public string FirstName { get; set; } = "";
    public string LastName { get; set; } = "";
    public string SSNLast4 { get; set; } = "";
    public string DateOfBirth { get; set; } = "";
    public string AddressLine1 { get; set; } = "";
    public string AddressLine2 { get; set; } = "";
    public string City { get; set; } = "";
    public string State { get; set; } = "";
    public string Zip { get; set; } = "";
    public string BankToken { get; set; } = "";
    public string BankId { get; set; } = "";
    public string BankHolderName { get; set; } = "";
    public string BankLast4 { get; set; } = "";
    public string RoutingNumber { get; set; } = "";
    public string BankName { get; set; } = "";
    public string CardToken { get; set; } = "";
    public string CardId { get; set; } = "";
    public string NameOnCard { get; set; } = "";
    public string CardLast4 { get; set; } = "";
    public string CardBrand { get; set; } = "";
    public string CardMonth { get; set; } = "";
    public string CardYear { get; set; } = "";
    public bool HasDocument { get; set; }
}

public class PayoutRecord { public string PayoutId { get; set; } = ""; public double Amount { get; set; } public double Fee { get; set; } public DateTime PayOutDateTime { get; set; } public string Status { get; set; } = "in_transit"; public string PayOutInfo { get; set; } = ""; }

public class StoreData
{
    public int StoreId { get; set; }
    public string Name { get; set; } = "";
    public string Code { get; set; } = "";
    public string BrandName { get; set; } = "";
    public string LocationType { get; set; } = "store";
    public string Address1 { get; set; } = "";
    public string Address2 { get; set; } = "";
    public string City { get; set; } = "";
    public string State { get; set; } = "";
    public string Zip { get; set; } = "";
    public double Latitude { get; set; }
    public double Longitude { get; set; }
    public string Notes { get; set; } = "";
    // what the store wants done with an order the driver cannot deliver: "0" return it, "1" dispose
    // of it (close), "2" leave the package (customer unavailable only)
    public string CustomerUnavailableWorkflow { get; set; } = "1";
    public string CustomerRefusedDeliveryWorkflow { get; set; } = "1";
    public string FullAddress => $"{Address1}, {City}, {State} {Zip}";
}

public class JobData
{
    public int JobId { get; set; }
    public int StoreId { get; set; }
    public DateTime? JobStart { get; set; }
    public DateTime? JobEnd { get; set; }
    public int StartInMinutes { get; set; } = 30;
    public int DurationMinutes { get; set; } = 120;
    public int? DeliveredMinutesAgo { get; set; }   // seed: a job already delivered this long ago
    public string JobStatus { get; set; } = "new";
    public double GuaranteeRate { get; set; }
    public double PeakHourBonus { get; set; }
    public bool IsSpecialDelivery { get; set; }
    public string OrderPartnerType { get; set; } = "";
    public List<OrderData> Orders { get; set; } = new();
    // run-time state
    public int? DriverId { get; set; }
    public string CancelledBy { get; set; } = "";
    public bool ArrivedAtStore { get; set; }
    public DateTime? ConfirmedAt { get; set; }
    public DateTime? PickedAt { get; set; }
    public DateTime? DeliveredAt { get; set; }
    public string PickupNotReadyReason { get; set; } = "";
    public string Feedback { get; set; } = "";
}

public class OrderData
{
    public int OrderId { get; set; }
    public string PartnerOrderId { get; set; } = "";
    public string FirstName { get; set; } = "";
    public string LastName { get; set; } = "";
    public string Phone { get; set; } = "";
    public string Email { get; set; } = "";
    public string Address1 { get; set; } = "";
    public string Address2 { get; set; } = "";
    public string City { get; set; } = "";
    public string State { get; set; } = "";
    public string Zip { get; set; } = "";
    public double Latitude { get; set; }
    public double Longitude { get; set; }
    public List<ItemData> Items { get; set; } = new();
    public bool ContainsAlcohol { get; set; }
    public bool ColdChain { get; set; }
    public bool ContactLess { get; set; }
    public string CustomerSign { get; set; } = "Yes";
    public string Priority { get; set; } = "normal";
    public string Notes { get; set; } = "";
    public double Fee { get; set; }
    public double Tip { get; set; }
    public double Extra { get; set; }
    // run-time state
    public string Status { get; set; } = "new";
    public string ReturnReason { get; set; } = "";
    public string ReceiverDetails { get; set; } = "";
    public string Parkingslot { get; set; } = "";
    public DateTime? DeliveredAt { get; set; }
    public List<string> Proofs { get; set; } = new();
    public string Rating { get; set; } = "";    // the driver's rating and remark sent with a proof
    public string Remarks { get; set; } = "";
    public string FullAddress => $"{Address1}, {City}, {State} {Zip}";
}

public class ItemData { public string Name { get; set; } = ""; public int ItemCount { get; set; } = 1; }

public class SlotTemplate { public long AreaId { get; set; } public string StartTime { get; set; } = "09:00"; public string EndTime { get; set; } = "13:00"; public int BookingsAllowed { get; set; } = 2; }

public class SlotData
{
    public long SlotId { get; set; }
    public long AreaId { get; set; }
    public long RegionId { get; set; }
    public DateTime Date { get; set; }          // local date
    public DateTime Start { get; set; }         // local
    public DateTime End { get; set; }           // local
    public int BookingsAllowed { get; set; }
    public List<SlotBooking> Bookings { get; set; } = new();
}

public class SlotBooking { public long DriverBookingId { get; set; } public int DriverId { get; set; } public string Status { get; set; } = "Confirmed"; public DateTime BookedAt { get; set; } }

public class StripeTokenData { public string Id { get; set; } = ""; public string Type { get; set; } = ""; public string Last4 { get; set; } = ""; public string Brand { get; set; } = ""; public string ExpMonth { get; set; } = ""; public string ExpYear { get; set; } = ""; public string RoutingNumber { get; set; } = ""; public string HolderName { get; set; } = ""; public Dictionary<string, string> Fields { get; set; } = new(); public bool Used { get; set; } }

public class JobSettingsData
{
    public int ColdChainComplianceWindowTime { get; set; } = 30;
    public bool IsAutoReturnStart { get; set; }
    public int DriverWaitTimeAtCustomerDoor { get; set; } = 5;
    public int EnrouteToPickupBeaconTime { get; set; } = 30;
    public int EnrouteToDeliveryBeaconTime { get; set; } = 30;
    public int EnrouteToReturnBeaconTime { get; set; } = 30;
    public bool EnrouteToPickupBeaconEnabled { get; set; } = true;
    public bool EnrouteToDeliveryBeaconEnabled { get; set; } = true;
    public bool EnrouteToReturnBeaconTimeEnabled { get; set; } = true;
    public int DriverCanPickupBeforeTime { get; set; } = 60;
    public int AcceptDeliveryBeforeStartTime { get; set; } = 120;
    public bool DetectEarlyDeliveriesAndShowMessage { get; set; }
    public string DetectEarlyDeliveriesPreventORAllow { get; set; } = "show&allow";
    public int EarningAmountPageTimeoutSeconds { get; set; } = 10;
    public int LegalDrinkingAge { get; set; } = 21;
    public int ShowSignaturePanelonReturnScreen { get; set; } = 1;
    public int ShowSignaturePanelonDeliveredScreen { get; set; } = 1;
    public bool DisableOrderReturnsWorkflow { get; set; }
    public bool EnablePickupNotReadyWorkflow { get; set; } = true;
    public int DriverWaitTimeAtPickupLoc { get; set; } = 10;
    public bool ParkingSlotRequired { get; set; }
    public long MaxDistanceToleranceForArrivedAtStore { get; set; } = 500;
}

public record OtpEntry(int DriverId, string Purpose, string Code, string Destination, DateTime IssuedAt);

/// <summary>All server state. Every handler locks <see cref="Gate"/> while it reads or changes it.</summary>
public class DataStore
{
    public readonly object Gate = new();
    public Seed Seed { get; private set; } = new();
    public List<DriverData> Drivers => Seed.Drivers;
    public List<StoreData> Stores => Seed.Stores;
    public List<JobData> Jobs => Seed.Jobs;
    public List<SlotData> Slots { get; } = new();
    public Dictionary<string, int> Tokens { get; } = new();          // UserToken -> driver id
    public List<OtpEntry> Otps { get; } = new();
    public Dictionary<string, StripeTokenData> StripeTokens { get; } = new();
    public Dictionary<string, byte[]> Images { get; } = new();
    public List<Dictionary<string, object?>> DriverEvents { get; } = new();
    public List<Dictionary<string, object?>> JobEvents { get; } = new();
    public List<string> MobileLogs { get; } = new();
    public List<string> Exceptions { get; } = new();
    public List<string> Devices { get; } = new();
    public List<string> SlotPromptResponses { get; } = new();
    public List<(int DriverId, double Lat, double Lon, DateTime At)> Locations { get; } = new();
    public Action<string> Log { get; set; } = Console.WriteLine;
    long _next = 1000;

    public static readonly JsonSerializerOptions ReadOptions = new()
    {
        PropertyNameCaseInsensitive = true,
        NumberHandling = JsonNumberHandling.AllowReadingFromString,
        ReadCommentHandling = JsonCommentHandling.Skip,
        AllowTrailingCommas = true,
    };

    public static DataStore Load(string seedPath)
    {
        var store = new DataStore();
        store.Seed = JsonSerializer.Deserialize<Seed>(File.ReadAllText(seedPath), ReadOptions) ?? new Seed();
        var now = DateTime.UtcNow;
        foreach (var job in store.Jobs)
        {
            job.JobStart ??= now.AddMinutes(job.StartInMinutes);
            job.JobEnd ??= job.JobStart.Value.AddMinutes(job.DurationMinutes);
            job.JobStart = DateTime.SpecifyKind(job.JobStart.Value, DateTimeKind.Utc);
            job.JobEnd = DateTime.SpecifyKind(job.JobEnd.Value, DateTimeKind.Utc);
            if (job.DeliveredMinutesAgo is int ago)
            {
                job.JobStatus = "delivered"; job.DeliveredAt = now.AddMinutes(-ago); job.ConfirmedAt ??= job.DeliveredAt.Value.AddMinutes(-45);
                job.PickedAt ??= job.DeliveredAt.Value.AddMinutes(-30);
                foreach (var o in job.Orders.Where(o => o.Status == "new")) { o.Status = "delivered"; o.DeliveredAt = job.DeliveredAt; }
            }
        }
        foreach (var d in store.Drivers)
            foreach (var n in store.Seed.NotificationSettings)
                d.Notifications.TryAdd(n.Key, n.IsEnabled);
        var today = DateTime.Now.Date;
        for (int day = 0; day < store.Seed.SlotDays; day++)
            foreach (var t in store.Seed.SlotTemplates)
            {
                var date = today.AddDays(day);
                store.Slots.Add(new SlotData
                {
                    SlotId = store.NextId(), AreaId = t.AreaId, RegionId = store.RegionOfArea(t.AreaId)?.RegionId ?? 0, Date = date,
                    Start = date + TimeSpan.Parse(t.StartTime, CultureInfo.InvariantCulture),
                    End = date + TimeSpan.Parse(t.EndTime, CultureInfo.InvariantCulture), BookingsAllowed = t.BookingsAllowed,
                });
            }
        return store;
    }

    public long NextId() => Interlocked.Increment(ref _next);

    public string Config(string key, string fallback = "") =>
        Seed.Config.TryGetValue(key, out var v) ? v : fallback;

    public DriverData? Driver(int id) => Drivers.FirstOrDefault(d => d.Driverid == id);
    public DriverData? DriverByEmail(string email) =>
        Drivers.FirstOrDefault(d => string.Equals(d.Email, email?.Trim(), StringComparison.OrdinalIgnoreCase));
    public StoreData? Store(int id) => Stores.FirstOrDefault(s => s.StoreId == id);
    public JobData? Job(int id) => Jobs.FirstOrDefault(j => j.JobId == id);
    public RegionData? RegionOfArea(long areaId) => Seed.Regions.FirstOrDefault(r => r.Areas.Any(a => a.Areaid == areaId));
    public AreaData? Area(long areaId) => Seed.Regions.SelectMany(r => r.Areas).FirstOrDefault(a => a.Areaid == areaId);

    public string IssueToken(DriverData d)
    {
        foreach (var old in Tokens.Where(t => t.Value == d.Driverid).Select(t => t.Key).ToList())
            Tokens.Remove(old);                      // a new sign-in makes the old token stale
        var token = Convert.ToHexString(System.Security.Cryptography.RandomNumberGenerator.GetBytes(24));
        Tokens[token] = d.Driverid;
        return token;
    }

    /// <summary>Makes a new one-time code, keeps it and writes it to the log as an SMS gateway would send it.</summary>
    public string IssueOtp(DriverData d, string purpose, string destination)
    {
        Otps.RemoveAll(o => o.DriverId == d.Driverid && o.Purpose == purpose);
        var code = System.Security.Cryptography.RandomNumberGenerator.GetInt32(0, 10000).ToString("D4");
        Otps.Add(new OtpEntry(d.Driverid, purpose, code, destination, DateTime.UtcNow));
        Log($"OTP driver={d.Driverid} email={d.Email} purpose={purpose} to={destination} code={code}");
        return code;
    }

    public bool CheckOtp(DriverData d, string purpose, string code, bool consume)
    {
        var e = Otps.LastOrDefault(o => o.DriverId == d.Driverid && o.Purpose == purpose);
        if (e == null || string.IsNullOrEmpty(code) || e.Code != code.Trim() || DateTime.UtcNow - e.IssuedAt > TimeSpan.FromMinutes(15))
            return false;
        if (consume) Otps.Remove(e);
        return true;
    }

    /// <summary>The newest code sent to a driver given by id, e-mail or mobile number (for tests).</summary>
    public OtpEntry? LastOtp(string who)
    {
        lock (Gate)
        {
            var d = int.TryParse(who, out var id) ? Driver(id) : null;
            d ??= DriverByEmail(who) ?? Drivers.FirstOrDefault(x => x.MobileNo == who || x.PendingMobileNo == who);
            return d == null ? null : Otps.LastOrDefault(o => o.DriverId == d.Driverid);
        }
    }
}
