/*
 * Holds one service area (id, name, description, zip list, region, selection state) as a bindable
 * view model and also carries the methods that load areas from the server and from the local
 * database. The two server methods fetch a list through RestService, convert it to Area rows with
 * ConvertListToAreaTableList and insert those into App.Database.Area.
 * GetAreaViewModelListFromLocalDb reads the rows back and rebuilds view models, deserializing the
 * zip list from the JSON text that the conversion stored. AreaInfo is the shape of the area search
 * result: the area list plus a total count. Errors are reported through
 * Common.Instance.SendExceptionMail, and the server methods hide the loading dialog in finally
 * blocks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using DranoZo.Validation;
using DranoZo.Models;
using Xamarin.Forms;
using Plugin.Media;
using Plugin.Media.Abstractions;
using CarouselView.FormsPlugin.Abstractions;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Services;
using DranoZo.ViewPages;
using DranoZo.Services;
using Xamarin.Essentials;
using DranoZo.Helper;
using Newtonsoft.Json;
using ImageCircle.Forms.Plugin.Abstractions;
using static DranoZo.Helper.ResourceFilesHelper;

namespace DranoZo.ViewModels
{
    public class AreaInfo
    {
        public List<AreaViewModel> AreaData { get; set; }
        public int TotalCount { get; set; }
    }
    public class AreaViewModel : ValidatableBase
    {
        /// <summary>
        /// Passed to every action log and exception report written by this class.
        /// </summary>
        private const string _strModuleName = "AreaViewModel";
        private int regionid;
        public int Regionid
        {
            get
            {
                return regionid;
            }
            set
            {
                SetProperty(ref regionid, value);
            }
        }

        private string areaid;
        /// <summary>
        /// Kept as text here; ConvertListToAreaTableList parses it as a long, turning an empty
        /// value into 0.
        /// </summary>
        public string Areaid
        {
            get
            {
                return areaid;
            }
            set
            {
                SetProperty(ref areaid, value);
            }
        }

        private string areaName;
        public string AreaName
        {
            get
            {
                return areaName;
            }
            set
            {
                SetProperty(ref areaName, value);
            }
        }

string description;
        public string Description
        {
            get
            {
                return description;
            }
            set
            {
                SetProperty(ref description, value);
            }
        }
        string areatype = string.Empty;
        public string Areatype
        {
            get
            {
                return areatype;
            }
            set
            {
                SetProperty(ref areatype, value);
            }
        }

        /// <summary>
        /// Stored in the database as a JSON string and deserialized back on load.
        /// </summary>
        List<AreaZip> areazip;

        //Area wise Zip
        public List<AreaZip> Areazip
        {
            get
            {
                return areazip;
            }
            set
            {
                SetProperty(ref areazip, value);
            }
        }

        /// <summary>
        /// Kept as text; the getter turns null or empty into "false", so bindings never see an
        /// empty value.
        /// </summary>
        string isSelected = "false";
        public string IsSelected
        {
            get
            {
                if (!string.IsNullOrEmpty(isSelected))
                {
                    return isSelected;
                }
                else
                {
                    return "false";
                }
            }
            set
            {
                SetProperty(ref isSelected, value);
            }
        }

        bool isSelectedBgColor;
        public bool IsSelectedBgColor
        {
            get
            {
                return isSelectedBgColor;
            }
            set
            {
                SetProperty(ref isSelectedBgColor, value);
            }
        }
        /// <summary>
        ///  GetAreaListAndSaveToLocalDb
        /// </summary>
        /// <returns></returns>
        public async Task GetAreaListAndSaveToLocalDb123(bool isForegroundSync = false)
        {
            try
            {
                await Task.Delay(100);
                bool isNetwork = EssentialHelper.Instance.IsNetworkAvailable();
                if (isNetwork)
                {
                    UserDialogs.Instance.ShowLoading(ResourceFilesHelper.GetStringResourceByName("MsgPbLoading"));

                    //Get all Area
                    Common.Instance.WriteDriverActionLog(_strModuleName, "GetAreaListAndSaveToLocalDb", "baseUrl/Area/Search", "requestparams:request param not needed");
                    var reponse = await RestService.Instance.GetAreaListAsync(string.Empty);
                    if (reponse != null)
                    {
                        Common.Instance.WriteDriverActionLog(_strModuleName, "GetAreaListAndSaveToLocalDb", "baseUrl/Area/Search", "response:" + JsonConvert.SerializeObject(reponse));
                        if (reponse.Status == true)
                        {
                            // Hidden as soon as a successful response arrives, before the
                            // conversion and insert; the finally block hides it again on every
                            // exit, including no network and exceptions.
                            UserDialogs.Instance.HideLoading();
                            if (reponse.Result != null && reponse.Result.AreaData.Count > 0)
                            {
                                var areaData = ConvertListToAreaTableList(reponse.Result.AreaData);
                                // The log line is written only when more than one row was
                                // inserted, so a single inserted row is not logged.
                                if (await App.Database.Area.InsertAllAsync(areaData) > 1)
                                {
                                    Common.Instance.WriteOutputLog("Area list added");
                                }
                            }
                        }
                        // Result is joined through its ToString, so this line records the response
                        // type rather than the area data.
                        string str = "Status:" + reponse.Status + ":: " + "Result:" + reponse.Result + "Message:" + reponse.Message;
                        Common.Instance.WriteDriverActionLog(_strModuleName, "GetAreaListAndSaveToLocalDb", "baseUrl/Area/Search", str);
                    }
                }
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
            finally
            {
                UserDialogs.Instance.HideLoading();
            }
        }

        /// <summary>
        ///   GetAreaByRegionAndSaveToLocalDb - Api Call
        /// </summary>
        /// <returns></returns>
        public async Task<List<AreaViewModel>> GetAreaByRegionAndSaveToLocalDb(long _regionId, bool isForegroundSync = false)
        {
            // Starts empty and is returned unchanged when there is no network, a failed response
            // or an exception, so callers always get a list and never null.
            List<AreaViewModel> resultAreaVmList = new List<AreaViewModel>();
            try
            {
                bool isNetwork = EssentialHelper.Instance.IsNetworkAvailable();
                if (isNetwork)
                {
                    UserDialogs.Instance.ShowLoading(ResourceFilesHelper.GetStringResourceByName("MsgPbLoading"));

                    //Get all Area
                    Common.Instance.WriteDriverActionLog(_strModuleName, "GetAreaByRegionAndSaveToLocalDb", "baseUrl/Region/RegionId", "requestparams:request param not needed");
                    var reponse = await RestService.Instance.GetAreaByRegionIdAsync(_regionId);
                    if (reponse != null)
                    {
                        Common.Instance.WriteDriverActionLog(_strModuleName, "GetAreaByRegionAndSaveToLocalDb", "baseUrl/Region/RegionId", "response:" + JsonConvert.SerializeObject(reponse));
                        if (reponse.Status == true)
                        {
                            UserDialogs.Instance.HideLoading();
                            if (reponse.Result != null && reponse.Result.Regionarea != null)
                            {
                                // Callers get the server's own list object, not the converted
                                // rows.
                                resultAreaVmList = reponse.Result.Regionarea;
                                var areaData = ConvertListToAreaTableList(resultAreaVmList);
                                // The insert is awaited so the count is logged and an insert
                                // failure is caught below. The loading dialog is always hidden on exit.
                                Common.Instance.WriteOutputLog(await App.Database.Area.InsertAllAsync(areaData) + " Area added in local db");
                            }
                        }
                        string str = "Status:" + reponse.Status + ":: " + "Result:" + reponse.Result + "Message:" + reponse.Message;
                        Common.Instance.WriteDriverActionLog(_strModuleName, "GetAreaListAndSaveToLocalDb", "baseUrl/Area/Search", str);
                    }
                }
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
            finally
            {
                UserDialogs.Instance.HideLoading();
            }
            return resultAreaVmList;
        }
        /// <summary>
        /// Get Area List From Local DB
        /// </summary>
        /// <param name="_regionId"></param>
        /// <returns></returns>
        public List<AreaViewModel> GetAreaViewModelListFromLocalDb(long _regionId = 0)
        {
            // Reads synchronously; the action log is written before the try block.
            Common.Instance.WriteDriverActionLog(_strModuleName, "GetAreaViewModelListFromLocalDb", "Get Area View Model List From Local Database");
            List<AreaViewModel> resultAreaViewModelList = new List<AreaViewModel>();
            try
            {
                List<Area> areaLocalDbList = new List<Area>();
                // Blocks on the database task with .Result instead of awaiting, keeping this
                // method synchronous; a failed read surfaces as an AggregateException in the outer
                // catch.
                var data = App.Database.Area.GetDataAsync().Result;
                // A region id of 0 or below returns every stored area; a positive id such as 7
                // keeps only rows whose RegionId is 7.
                if (_regionId > 0)
                {
                    areaLocalDbList = data.Where(x => x.RegionId == _regionId).ToList();
                }
                else
                {
                    areaLocalDbList = data;
                }
                Common.Instance.WriteOutputLog(areaLocalDbList.Count + " @Area Featch from local db");
                foreach (var itemt in areaLocalDbList)
                {
                    if (itemt != null)
                    {
                        AreaViewModel modelItem = new AreaViewModel();
                        try
                        {
                            modelItem.Areaid = itemt.AreaID.ToString();
                            modelItem.AreaName = itemt.AreaName;
                            modelItem.Description = itemt.Description;
                            // Assigns the backing field directly rather than going through the
                            // IsSelected setter.
                            modelItem.isSelected = itemt.IsSelected;
                            // A stored value of the text "null", which JsonConvert writes for a
                            // null list, passes this check and deserializes back to a null
                            // Areazip.
                            if (!string.IsNullOrEmpty(itemt.AreaZip))
                            {
                                modelItem.Areazip = JsonConvert.DeserializeObject<List<AreaZip>>(itemt.AreaZip);
                            }
                            else
                            {
                                modelItem.Areazip = new List<AreaZip>();
                            }
                        }
                        catch (Exception)
                        {
                            // A row whose zip JSON fails to parse is dropped on its own; the
                            // remaining rows still load.
                            modelItem = null;
                        }
                        if (modelItem != null)
                        {
                            resultAreaViewModelList.Add(modelItem);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An outer failure discards any items already built and returns an empty list.
                resultAreaViewModelList = new List<AreaViewModel>();

                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
            return resultAreaViewModelList;
        }
        /// <summary>
        /// Convert list  to area table list
        /// </summary>
        /// <param name="list"></param>
        /// <returns></returns>
        private List<Area> ConvertListToAreaTableList(List<AreaViewModel> list)
        {
            // The whole input list is serialized into the action log before conversion.
            Common.Instance.WriteDriverActionLog(_strModuleName, "ConvertListToAreaTableList", "AreaViewModel : " + JsonConvert.SerializeObject(list));
            List<Area> listAreaTables = new List<Area>();
            try
            {
                // A null list throws at the foreach and gives an empty result; a non-numeric
                // Areaid makes long.Parse throw, which keeps the rows converted before it and
                // drops that row and all after it.
                foreach (var itemt in list)
                {
                    // IsSelected is always stored as "false", whatever the view model held, and
                    // the zip list is written as JSON text.
                    Area item = new Area
                    {
                        AreaID = string.IsNullOrEmpty(itemt.Areaid) ? 0 : long.Parse(itemt.Areaid),
                        AreaName = itemt.AreaName,
                        Description = itemt.Description,
                        IsSelected = "false",
                        AreaZip = JsonConvert.SerializeObject(itemt.Areazip),
                        RegionId = itemt.Regionid
                    };
                    listAreaTables.Add(item);
                }
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
            return listAreaTables;
        }
    }
}
