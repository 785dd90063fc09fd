// Stand-in for the DranoZo driver backend: accounts, sign-in tokens, OTP and password flows, profile,
// vehicle, notification settings, reference data and telemetry sinks.
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace DranoZoServer;

public static partial class Program
{
    const string A = "/v1api/";

    static string SelfBase(HttpRequest r) => $"{r.Scheme}://{r.Host}{r.PathBase}/";

    /// <summary>Config values starting with "/" are paths on this server (e.g. DriverServiceBaseURL "/dtm/").</summary>
    static string ServiceUrl(DataStore db, HttpRequest r, string key, string fallback)
    {
        var v = db.Config(key, fallback);
        return v.StartsWith("/") ? SelfBase(r).TrimEnd('/') + v : v;
    }

    static object DriverJson(DataStore db, HttpRequest r, DriverData d) => new
    {
        driverid = d.Driverid, firstname = d.FirstName, lastname = d.LastName, mobileno = d.MobileNo,
        address = d.Address, Address1 = d.Address1, driverratings = d.DriverRatings, status = d.Status,
        dateofbirth = d.DateOfBirth, gender = d.Gender, emergencycontactname = d.EmergencyContactName,
        emergencycontactno = d.EmergencyContactNo, city = d.City, state = d.State, zip = d.Zip,
        currentstatus = d.CurrentStatus, email = d.Email, ssno = d.Ssno, driverlicenseno = d.DriverLicenseNo,
        licensevalidtill = d.LicenseValidTill, licenseissuedby = d.LicenseIssuedBy,
        Area = d.Areas.Select(id => AreaJson(db, id, true)).Where(a => a != null).ToList(),
        Images = string.IsNullOrEmpty(d.ProfileImage) ? new List<object>() : new List<object> { new { id = "1", type = "profile", imageurl = d.ProfileImage } },
        Vehicles = d.Vehicles, TimeZoneName = d.TimeZoneName, LogsEnabled = d.LogsEnabled, AgentCode = d.AgentCode,
        CountryCode = d.CountryCode, DriverType = d.DriverType, ApplicationFlow = d.ApplicationFlow,
        Region = d.RegionId.ToString(),
        DriverServiceBaseURL = ServiceUrl(db, r, "DriverServiceBaseURL", "/dtm/"),
        EventServiceBaseURL = ServiceUrl(db, r, "EventServiceBaseURL", "/v1api/"),
    };

    static object? AreaJson(DataStore db, long areaId, bool selected)
    {
        var a = db.Area(areaId);
        if (a == null) return null;
        return new
        {
            Regionid = db.RegionOfArea(areaId)?.RegionId ?? 0, Areaid = a.Areaid.ToString(), AreaName = a.AreaName,
            Description = a.Description, Areatype = a.Areatype,
            Areazip = a.Zips.Select((z, i) => new { AreaId = a.Areaid.ToString(), ZipId = (i + 1).ToString(), Zipcode = z }).ToList(),
            IsSelected = selected ? "true" : "false",
        };
    }

    static void MapAccount(WebApplication app, DataStore db)
    {
        // #1 sign-in
        app.MapPost(A + "Auth/Driver", async (HttpRequest r) =>
        {
            var b = await Body(r);
            return Open(r, db, () =>
            {
                var d = db.DriverByEmail(S(b, "Email"));
                if (d == null || d.Password != S(b, "Password"))
                    return Fail("invalidcredentials", "The e-mail or password is incorrect.");
                if (d.Status == "new")
                    return Fail("verifyphonenumber", "Please verify your phone number to continue.", new
                    {
                        Driver = new { Driverid = d.Driverid, FirstName = d.FirstName, LastName = d.LastName, MobileNo = d.MobileNo, Email = d.Email, Status = d.Status },
                    });
                if (d.Status != "active")
                    return Fail("accountinactive", "Your account is not active.", new { Driver = new { Driverid = d.Driverid, FirstName = d.FirstName, LastName = d.LastName, MobileNo = d.MobileNo, Email = d.Email, Status = d.Status } });
                var token = db.IssueToken(d);
                db.Log($"sign-in driver={d.Driverid} {d.Email}");
                return Ok(new
                {
                    UserToken = token, id = d.Driverid.ToString(), Email = d.Email, fullName = d.FullName, RoleName = "Driver",
                    ApplicationFlow = d.ApplicationFlow,
                    EventServiceBaseURL = ServiceUrl(db, r, "EventServiceBaseURL", "/v1api/"),
                    DriverServiceBaseURL = ServiceUrl(db, r, "DriverServiceBaseURL", "/dtm/"),
                });
            });
        });

        // #2 profile
        app.MapGet(A + "Driver/{id:int}", (HttpRequest r, int id) => Authed(r, db, d => Ok(DriverJson(db, r, d)), id));

        // #3 registration: a new driver with status "new" who must verify the phone number
        app.MapPost(A + "Driver/Register", async (HttpRequest r) =>
        {
            var b = await Body(r);
            return Open(r, db, () =>
            {
                var email = S(b, "email").Trim();
                var missing = new[] { "firstname", "lastname", "mobileno", "email", "password" }.FirstOrDefault(k => string.IsNullOrWhiteSpace(S(b, k)));
                if (missing != null) return Fail("fieldrequired", $"The field {missing} is required.");
                if (db.DriverByEmail(email) != null) return Fail("emailalreadyexists", "A driver with this e-mail already exists.");
                if (db.Drivers.Any(x => x.MobileNo == S(b, "mobileno"))) return Fail("mobilealreadyexists", "A driver with this mobile number already exists.");
                var d = new DriverData
                {
                    Driverid = db.Drivers.Count == 0 ? 1 : db.Drivers.Max(x => x.Driverid) + 1, FirstName = S(b, "firstname"), LastName = S(b, "lastname"),
                    MobileNo = S(b, "mobileno"), Email = email, Password = S(b, "password"), Status = "new", Address = S(b, "address"),
                    Address1 = S(b, "addressline2"), Gender = S(b, "gender"), DateOfBirth = S(b, "dateofbirth"), City = S(b, "city"),
                    State = S(b, "state"), Zip = S(b, "zip"), DriverLicenseNo = S(b, "driverlicenseno"), Ssno = S(b, "ssno"),
                    LicenseValidTill = S(b, "licensevalidtill"), LicenseIssuedBy = S(b, "licenseissuedby"), RegionId = L(b, "regionid"),
                    TimeZoneName = S(b, "timezonename"),
                };
                if (b["area"] is JsonArray areas) d.Areas = areas.Select(a => (long)Num(a is JsonObject ao ? S(ao, "Areaid") : a?.ToString() ?? "")).Where(x => x > 0).ToList();
                if (!string.IsNullOrEmpty(S(b, "type")))
                    d.Vehicles.Add(new VehicleData { Vehicleid = (int)db.NextId(), Type = S(b, "type"), Make = S(b, "make"), Model = S(b, "model"), Color = S(b, "color"), Licenseplatenumber = S(b, "licenseplateno") });
                foreach (var n in db.Seed.NotificationSettings) d.Notifications[n.Key] = n.IsEnabled;
                db.Drivers.Add(d);
                db.Log($"registered driver={d.Driverid} {d.Email}");
                return Ok(new { Driverid = d.Driverid, Mobileno = d.MobileNo, Email = d.Email, FirstName = d.FirstName, LastName = d.LastName, Address = d.Address, Status = d.Status, Gender = d.Gender, Dateofbirth = d.DateOfBirth }, "Registration successful.", "registrationsuccess");
            });
        });

        // #4 registration images (multipart, AppToken only)
        app.MapPost(A + "Driver/UploadImage", async (HttpRequest r) =>
        {
            var form = await r.ReadFormAsync();
            var file = form.Files["file"];
            var bytes = file == null ? Array.Empty<byte>() : await ReadAll(file);
            return Open(r, db, () =>
            {
                var d = db.Driver((int)Num(form["driverId"].ToString()));
                if (d == null) return Fail("drivernotfound", "Driver not found.");
                if (bytes.Length == 0) return Fail("filerequired", "No image was sent.");
                var path = StoreImage(db, d.Driverid, form["type"].ToString(), file!.FileName, bytes);
                if (form["type"].ToString().Contains("profile", StringComparison.OrdinalIgnoreCase)) d.ProfileImage = path;
                return Ok(path, "Image uploaded.");
            });
        });

        // #5 send a verification code to the mobile number (first verification or number change)
        app.MapPost(A + "Driver/SendVerificationCode", async (HttpRequest r) =>
        {
            var b = await Body(r);
            return Open(r, db, () =>
            {
                var d = db.Driver(I(b, "driverid")) ?? db.DriverByEmail(S(b, "email"));
                if (d == null) return Fail("drivernotfound", "Driver not found.");
                var mobile = S(b, "mobile");
                if (string.IsNullOrWhiteSpace(mobile)) mobile = d.MobileNo;
                var isUpdate = S(b, "IsMobileUpdate").Equals("true", StringComparison.OrdinalIgnoreCase);
                if (isUpdate)
                {
                    if (db.Drivers.Any(x => x.Driverid != d.Driverid && x.MobileNo == mobile)) return Fail("mobilealreadyexists", "This mobile number is used by another driver.");
                    d.PendingMobileNo = mobile;
                }
                db.IssueOtp(d, isUpdate ? "mobileupdate" : "verify", mobile);
                return Ok("", "A verification code has been sent to your mobile number.", "verificationcodesent");
            });
        });

        // #6 first verification: the driver becomes active
        app.MapPost(A + "Driver/VerifySmsCode", async (HttpRequest r) =>
        {
            var b = await Body(r);
            return Open(r, db, () =>
            {
                var d = db.Driver(I(b, "driverid"));
                if (d == null) return Fail("drivernotfound", "Driver not found.");
                if (!db.CheckOtp(d, "verify", S(b, "smscode"), true)) return Fail("invalidverificationcode", "The verification code is invalid or has expired.");
                if (d.Status == "new") d.Status = "active";
                return Ok("", "Your phone number has been verified.", "phoneverified");
            });
        });

        // #7 number change: the pending number becomes the driver's number
        app.MapPost(A + "Driver/VerifySmsCodeForNewMobileNo", async (HttpRequest r) =>
        {
            var b = await Body(r);
            return Open(r, db, () =>
            {
                var d = db.Driver(I(b, "driverid"));
                if (d == null) return Fail("drivernotfound", "Driver not found.");
                if (!db.CheckOtp(d, "mobileupdate", S(b, "smscode"), true)) return Fail("invalidverificationcode", "The verification code is invalid or has expired.");
                if (!string.IsNullOrEmpty(d.PendingMobileNo)) { d.MobileNo = d.PendingMobileNo; d.PendingMobileNo = ""; }
                return Ok("", "Your mobile number has been updated.", "mobileupdated");
            });
        });

        // #8 forgot password: send code / verify or resend code / reset password
        app.MapPost(A + "Driver/ForgotPassword", async (HttpRequest r) =>
        {
            var b = await Body(r);
            return Open(r, db, () =>
            {
                if (b.ContainsKey("NewPassword") || b.ContainsKey("Otp"))
                {
                    var du = db.DriverByEmail(S(b, "Username"));
                    if (du == null) return Fail("emailnotfound", "No driver is registered with this e-mail.");
                    if (string.IsNullOrWhiteSpace(S(b, "NewPassword"))) return Fail("fieldrequired", "A new password is required.");
                    if (!db.CheckOtp(du, "reset", S(b, "Otp"), true)) return Fail("invalidotp", "The verification code is invalid or has expired.");
                    du.Password = S(b, "NewPassword");
                    foreach (var t in db.Tokens.Where(t => t.Value == du.Driverid).Select(t => t.Key).ToList()) db.Tokens.Remove(t);
                    db.Log($"password reset driver={du.Driverid}");
                    return Ok(new { Email = du.Email }, "Your password has been reset. Please sign in.", "passwordreset");
                }
                var d = db.DriverByEmail(S(b, "emailid"));
                if (d == null) return Fail("emailnotfound", "No driver is registered with this e-mail.");
                if (b.ContainsKey("smscode") && !string.IsNullOrEmpty(S(b, "smscode")))
                {
                    if (!db.CheckOtp(d, "reset", S(b, "smscode"), false)) return Fail("invalidotp", "The verification code is invalid or has expired.");
                    return Ok(new { Email = d.Email }, "The code is verified.", "otpverified");
                }
                db.IssueOtp(d, "reset", d.MobileNo);
                return Ok(new { Email = d.Email }, "A verification code has been sent to your registered mobile number.", "otpsent");
            });
        });

        // #9 change password (signed in)
        app.MapPost(A + "Driver/ChangePassword", async (HttpRequest r) =>
        {
            var b = await Body(r);
            return Authed(r, db, d =>
            {
                if (!string.Equals(S(b, "UserName"), d.Email, StringComparison.OrdinalIgnoreCase)) return Fail("notallowed", "The user name does not match the signed-in driver.");
                if (d.Password != S(b, "oldPassword")) return Fail("oldpasswordincorrect", "The old password is incorrect.");
                if (string.IsNullOrWhiteSpace(S(b, "newPassword"))) return Fail("fieldrequired", "A new password is required.");
                d.Password = S(b, "newPassword");
                return Ok(new { Email = d.Email }, "Your password has been changed.", "passwordchanged");
            });
        });

        // #10 profile edit (multipart PUT; the photo part may be empty)
        app.MapPut(A + "Driver/EditProfile", async (HttpRequest r) =>
        {
            var form = await r.ReadFormAsync();
            var file = form.Files["file"];
            var bytes = file == null ? Array.Empty<byte>() : await ReadAll(file);
            return Authed(r, db, d =>
            {
                string F(string k) => form[k].ToString();
                if ((int)Num(F("driverId")) != d.Driverid) return Fail("notallowed", "This profile cannot be changed with the given token.", null, 403);
                var keys = new List<object>();
                if (!string.IsNullOrEmpty(F("email")) && !string.Equals(F("email"), d.Email, StringComparison.OrdinalIgnoreCase))
                {
                    if (db.DriverByEmail(F("email")) != null) return Fail("emailalreadyexists", "A driver with this e-mail already exists.");
                    d.Email = F("email").Trim();
                    keys.Add(new { Code = "emailupdated", Message = "Email Updated", Parameter = "" });
                }
                if (!string.IsNullOrEmpty(F("mobileno")) && F("mobileno") != d.MobileNo)
                {
                    // the number changes only once the code sent to it is verified (VerifySmsCodeForNewMobileNo)
                    if (db.Drivers.Any(x => x.Driverid != d.Driverid && x.MobileNo == F("mobileno"))) return Fail("mobilealreadyexists", "This mobile number is used by another driver.");
                    d.PendingMobileNo = F("mobileno");
                    db.IssueOtp(d, "mobileupdate", d.PendingMobileNo);
                    keys.Add(new { Code = "redirecttootppage", Message = "RedirectToOtpPage", Parameter = "" });
                }
                var v = d.Vehicles.FirstOrDefault();
                if (v == null && !string.IsNullOrEmpty(F("vehicletype"))) d.Vehicles.Add(v = new VehicleData { Vehicleid = (int)db.NextId() });
                if (v != null)
                {
                    if (form.ContainsKey("vehicletype")) v.Type = F("vehicletype");
                    if (form.ContainsKey("make")) v.Make = F("make");
                    if (form.ContainsKey("model")) v.Model = F("model");
                    if (form.ContainsKey("color")) v.Color = F("color");
                    if (form.ContainsKey("licenseplateno")) v.Licenseplatenumber = F("licenseplateno");
                }
                if (!string.IsNullOrEmpty(F("accounttoken")) && db.StripeTokens.TryGetValue(F("accounttoken"), out var tok)) { tok.Used = true; d.Payout.AccountToken = tok.Id; }
                if (bytes.Length > 0) d.ProfileImage = StoreImage(db, d.Driverid, "profile", file!.FileName, bytes);
                keys.Add(new { Code = "profileupdated", Message = "Your profile has been updated.", Parameter = "" });
                return Results.Json(new { Status = true, Message = "Your profile has been updated.", Result = d.ProfileImage, StatusCode = 200, Errors = Array.Empty<object>(), KeyMessage = keys }, Out);
            });
        });

        // #11 stored images (profile photo), also under the "baseUrl/" prefix one page puts in front
        IResult Image(HttpRequest r, string name)
        {
            lock (db.Gate)
                return db.Images.TryGetValue("images/" + name, out var bytes) ? Results.Bytes(bytes, "image/png") : Results.NotFound();
        }
        app.MapGet(A + "images/{name}", (HttpRequest r, string name) => Image(r, name));
        app.MapGet(A + "baseUrl/images/{name}", (HttpRequest r, string name) => Image(r, name));

        // #12 vehicle add or update
        app.MapPut(A + "DriverVehicle/AddOrUpdate", async (HttpRequest r) =>
        {
            var b = await Body(r);
            return Authed(r, db, d =>
            {
                if (I(b, "DriverId") != 0 && I(b, "DriverId") != d.Driverid) return Fail("notallowed", "This vehicle cannot be changed with the given token.", null, 403);
                var missing = new[] { "VehicleType", "Make", "Model", "Color", "LicensePlateNo" }.FirstOrDefault(k => string.IsNullOrWhiteSpace(S(b, k)));
                if (missing != null) return Fail("fieldrequired", $"The field {missing} is required.");
                var id = I(b, "DriverVehicleId");
                var v = d.Vehicles.FirstOrDefault(x => x.Vehicleid == id) ?? d.Vehicles.FirstOrDefault();
                if (v == null) d.Vehicles.Add(v = new VehicleData { Vehicleid = (int)db.NextId() });
                v.Type = S(b, "VehicleType"); v.Make = S(b, "Make"); v.Model = S(b, "Model"); v.Color = S(b, "Color"); v.Licenseplatenumber = S(b, "LicensePlateNo");
                return Ok(v.Vehicleid.ToString(), "Vehicle details saved.", "vehiclesaved");
            });
        });

        // #13 vehicle options
        app.MapGet(A + "Driver/GetCarTypes", (HttpRequest r) => Authed(r, db, d => Ok(db.Seed.VehicleTypes.ToArray())));
        app.MapGet(A + "Driver/GetCarColors", (HttpRequest r) => Authed(r, db, d => Ok(db.Seed.VehicleColors.ToArray())));

        // #14 availability
        app.MapGet(A + "Driver/DriverStatus/{id:int}", (HttpRequest r, int id) => Authed(r, db, d => Ok(d.CurrentStatus), id));

        // #15-#17 notification settings, catering pop-up
        app.MapGet(A + "driver/DriverNotificationSettings/{id:int}", (HttpRequest r, int id) => Authed(r, db, d => Ok(db.Seed.NotificationSettings.Select(n => new
        {
            DriverId = d.Driverid.ToString(), n.Key, n.Title, n.Description, IsEnabled = d.Notifications.TryGetValue(n.Key, out var on) ? on : n.IsEnabled, n.IsReadOnly,
        }).ToList()), id));
        app.MapPut(A + "driver/UpdateDriverNotificationSettings", async (HttpRequest r) =>
        {
            var b = await Body(r);
            return Authed(r, db, d =>
            {
                var n = db.Seed.NotificationSettings.FirstOrDefault(x => string.Equals(x.Key, S(b, "Key"), StringComparison.OrdinalIgnoreCase));
                if (n == null) return Fail("settingnotfound", "Unknown notification setting.");
                // As the app reads the flag (SettingViewPage shows a row's switch only when IsReadOnly
                // is true), a setting with IsReadOnly false is the fixed one the driver cannot change.
                if (!n.IsReadOnly) return Fail("settingreadonly", "This setting cannot be changed.");
                var on = S(b, "IsEnabled").Equals("true", StringComparison.OrdinalIgnoreCase);
                d.Notifications[n.Key] = on;
                return Ok(new { DriverId = d.Driverid.ToString(), n.Key, n.Title, n.Description, IsEnabled = on, n.IsReadOnly }, "Setting saved.");
            });
        });
        app.MapPut(A + "driver/UpdateDriverCateringPopupLastSeen/{id:int}", (HttpRequest r, int id) => Authed(r, db, d => { d.CateringPopupLastSeen = DateTime.UtcNow; return Ok(true); }, id));

        // #28 availability and session events
        app.MapPost(A + "Event/driverPost", async (HttpRequest r) =>
        {
            var b = await Body(r);
            return Authed(r, db, d =>
            {
                var name = S(b, "EventName").ToLowerInvariant();
                switch (name)
                {
                    case "driverlogin": break;
                    case "driveravailable": d.CurrentStatus = "available"; d.Online = true; break;
                    case "driverbusy": d.CurrentStatus = "busy"; d.Online = false; break;
                    case "driverlogout": d.Online = false; d.CurrentStatus = "busy"; break;
                    default: return Fail("invalidevent", $"Unknown driver event '{name}'.");
                }
                d.Latitude = Num(S(b, "Latitude")) is var la && la != 0 ? la : d.Latitude;
                d.Longitude = Num(S(b, "Longitude")) is var lo && lo != 0 ? lo : d.Longitude;
                db.DriverEvents.Add(new Dictionary<string, object?> { ["EventName"] = name, ["DriverId"] = d.Driverid, ["EventDatetime"] = S(b, "EventDatetime") });
                if (name == "driverlogout")
                    foreach (var t in db.Tokens.Where(t => t.Value == d.Driverid).Select(t => t.Key).ToList()) db.Tokens.Remove(t);
                return Ok(new Dictionary<string, object> { ["EventName"] = name, ["CurrentStatus"] = d.CurrentStatus });
            });
        });

        // #29 GPS heartbeat on the driver-service host (only HTTP 200 is read)
        app.MapPost("/dtm/driver", async (HttpRequest r) =>
        {
            var b = await Body(r);
            lock (db.Gate)
            {
                var d = db.Driver(I(b, "driverId"));
                if (d == null) return Results.NotFound();
                d.Latitude = Num(S(b, "latitude")); d.Longitude = Num(S(b, "longitude"));
                db.Locations.Add((d.Driverid, d.Latitude, d.Longitude, DateTime.UtcNow));
                return Results.Ok();
            }
        });
        // #30/#31 tracking host
        app.MapPost("/api/location", async (HttpRequest r) =>
        {
            var b = await Body(r);
            lock (db.Gate)
            {
                var d = db.Driver(I(b, "driverId"));
                if (d == null) return Results.NotFound();
                db.Locations.Add((d.Driverid, Num(S(b, "latitude")), Num(S(b, "longitude")), DateTime.UtcNow));
                return Results.Ok();
            }
        });
        app.MapGet("/api/drivers/notify/{id:int}/{platform}", (int id, string platform) =>
        {
            lock (db.Gate) return db.Driver(id) == null ? Results.NotFound() : Results.Ok();
        });

        // #32-#34 device info, action logs, exception reports: stored
        app.MapPost(A + "Device", async (HttpRequest r) =>
        {
            var b = await Body(r);
            return Authed(r, db, d => { db.Devices.Add(b.ToJsonString()); return Ok(new Dictionary<string, object> { ["DeviceId"] = S(b, "DeviceId") }); });
        });
        app.MapPost(A + "MobileLogHistory", async (HttpRequest r) =>
        {
            var b = await Body(r);
            return Authed(r, db, d =>
            {
                var list = b["DriverActionLogEvent"] as JsonArray ?? new JsonArray();
                foreach (var e in list) db.MobileLogs.Add(e?.ToJsonString() ?? "");
                return Ok(list.Select(e => new { ActionLogId = I(e, "ActionLogId"), DriverId = d.Driverid }).ToList(), $"{list.Count} log entries stored.");
            });
        });
        app.MapPost(A + "Exception", async (HttpRequest r) =>
        {
            var b = await Body(r);
            return Open(r, db, () => { db.Exceptions.Add(b.ToJsonString()); return Ok(new Dictionary<string, object> { ["Count"] = db.Exceptions.Count }); });
        });
    }

    static async Task<byte[]> ReadAll(IFormFile f)
    {
        using var ms = new MemoryStream();
        await f.CopyToAsync(ms);
        return ms.ToArray();
    }

    static string StoreImage(DataStore db, int driverId, string type, string fileName, byte[] bytes)
    {
        var safe = new string((type + "_" + driverId + "_" + db.NextId()).Where(char.IsLetterOrDigit).ToArray());
        var path = "images/" + safe + ".png";
        db.Images[path] = bytes;
        return path;
    }

    static void MapReference(WebApplication app, DataStore db)
    {
        // #18 configuration: the asked names that the server knows
        app.MapPost(A + "Configuration", async (HttpRequest r) =>
        {
            var b = await Body(r);
            return Open(r, db, () =>
            {
                var names = (b["Settings"] as JsonArray ?? new JsonArray()).Select(x => S(x, "Name")).Where(n => n != "").ToList();
                if (names.Count == 0) names = db.Seed.Config.Keys.ToList();
                var keys = db.Seed.Config.Keys.ToList();
                return Ok(names.Where(n => db.Seed.Config.ContainsKey(n)).Select(n => new
                {
                    ConfigId = keys.IndexOf(n) + 1, Configkey = n,
                    Configvalue = db.Seed.Config[n].StartsWith("/") ? SelfBase(r).TrimEnd('/') + db.Seed.Config[n] : db.Seed.Config[n],
                }).ToList());
            });
        });
        // #19-#25 reference lists (several are read before sign-in, without a UserToken)
        app.MapPost(A + "State/Search", (HttpRequest r) => Open(r, db, () => Ok(db.Seed.States)));
        app.MapGet(A + "Region/GetAllRegion", (HttpRequest r) => Open(r, db, () => Ok(db.Seed.Regions.Select(x => new
        {
            x.RegionId, x.RegionName, x.TimeZoneName, x.BookingStartTime, x.BookingEndTime, x.Description,
        }).ToList())));
        app.MapGet(A + "Region/{id:long}", (HttpRequest r, long id) => Open(r, db, () =>
        {
            var x = db.Seed.Regions.FirstOrDefault(g => g.RegionId == id);
            if (x == null) return Fail("regionnotfound", "Region not found.");
            var today = DateTime.Today;
            return Ok(new
            {
                x.RegionId, x.RegionName, x.TimeZoneName, x.Description,
                BookingStartTime = (today + TimeSpan.Parse(x.BookingStartTime)).ToString("yyyy-MM-ddTHH:mm:ss"),
                BookingEndTime = (today + TimeSpan.Parse(x.BookingEndTime)).ToString("yyyy-MM-ddTHH:mm:ss"),
                Regionarea = x.Areas.Select(a => AreaJson(db, a.Areaid, false)).ToList(),
            });
        }));
        app.MapGet(A + "Area/GetAllArea", (HttpRequest r) => Open(r, db, () =>
        {
            var all = db.Seed.Regions.SelectMany(g => g.Areas).Select(a => AreaJson(db, a.Areaid, false)).ToList();
            return Ok(new { AreaData = all, TotalCount = all.Count });
        }));
        // #23 the driver's areas (AppToken only; the driver is named in the body)
        app.MapPut(A + "Area/UpdateDriverAreas", async (HttpRequest r) =>
        {
            var b = await Body(r);
            return Open(r, db, () =>
            {
                var d = db.Driver(I(b, "driverid"));
                if (d == null) return Fail("drivernotfound", "Driver not found.");
                var ids = (b["arealist"] as JsonArray ?? new JsonArray())
                    .Where(a => !S(a, "IsSelected").Equals("false", StringComparison.OrdinalIgnoreCase))
                    .Select(a => L(a, "Areaid")).Where(id => db.Area(id) != null).Distinct().ToList();
                var max = (int)Num(db.Config("AreaSelectionCount", "0"));
                if (max > 0 && ids.Count > max) return Fail("maxareaselection", $"You can select at most {max} areas.");
                if (ids.Count == 0) return Fail("selectarea", "Please select at least one area.");
                d.Areas = ids;
                d.RegionId = db.RegionOfArea(ids[0])?.RegionId ?? d.RegionId;
                return Ok(string.Join(",", ids), "Your delivery areas have been saved.", "areassaved");
            });
        });
        app.MapGet(A + "TimeZone/GetAllSystemTimeZones", (HttpRequest r) => Open(r, db, () => Ok(db.Seed.TimeZones)));
        app.MapGet(A + "ReturnReason", (HttpRequest r) => Open(r, db, () => Ok(db.Seed.ReturnReasons)));
        // #26 update check against the configured minimum build
        app.MapPost(A + "MobileVersion/CheckUpdate", async (HttpRequest r) =>
        {
            var b = await Body(r);
            // It answers every build, one below the minimum too: that one is told where to update.
            if (!AppOk(r, db)) return Fail("invalidapptoken", "The app token is missing or wrong.", null, 401);
            lock (db.Gate)
            {
                var build = I(b, "BuildNumber");
                bool newer = (int)Num(db.Config("LatestBuildNumber", "0")) > build;
                return Ok(new { UpdateAvaliable = newer, ForceUpdate = db.Seed.MinBuildNumber > build, DownloadUrl = db.Seed.DownloadUrl.StartsWith("/") ? SelfBase(r).TrimEnd('/') + db.Seed.DownloadUrl : db.Seed.DownloadUrl },
                    newer ? "" : "You are using the latest version of the app.");
            }
        });
        // #27 dashboard (the app discards the result)
        app.MapGet(A + "MobileDashboard/GetDashboard", (HttpRequest r) => Authed(r, db, d => Ok(new
        {
            OpenJobs = db.Jobs.Count(j => j.JobStatus == "new" && j.DriverId == null),
            ActiveJobs = db.Jobs.Count(j => j.DriverId == d.Driverid && (j.JobStatus == "confirmed" || j.JobStatus == "out_for_delivery")),
        })));
    }
}
