/*
 * Holds three settable strings, id, type and imageurl, with an empty constructor and no declared
 * validation rules.
 */
using System;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Acr.UserDialogs;
using Xamarin.Forms;
using DranoZo.Resx;
using DranoZo.Helper;
using Newtonsoft.Json;
using DranoZo.Models;
using DranoZo.Services;
using DranoZo.Validation;

namespace DranoZo.ViewModels
{
    public class ImgesViewModel : ValidatableBase
    {
        private const string _strModuleName = "ImgesViewModel";
        public String id { get; set; }
        public string type { get; set; }
        public string imageurl { get; set; }


        public ImgesViewModel()
        {
        }
    }
}
