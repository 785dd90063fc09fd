/*
 * Holds a bindable list of states and the id of the chosen one as a string, both set through the
 * base class's SetProperty.
 */
using DranoZo.Models;
using DranoZo.Validation;
using System.Collections.Generic;

namespace DranoZo.ViewModels
{
    public class StateViewModel : ValidatableBase
    {
        const string _strModuleName = "AreaViewModel";
        List<State> stateList;
        public List<State> StateList
        {
            get { return stateList; }
            set { SetProperty(ref stateList, value); }
        }

        string selectedStateId;
        public string SelectedStateId
        {
            get { return selectedStateId; }
            set { SetProperty(ref selectedStateId, value); }
        }
    }
}
