/*
 * Holds a list of production BOM lines for a page to bind to, either handed in through the list
 * constructor or fetched by Search for the BOM number given to the string constructor. Setting
 * Components keeps NoItems in step with whether the list is empty, and setting SelectedComponent
 * raises ItemSelected so the page can react to a tap. IsBusy is raised around the fetch and
 * cleared in the finally block even when the request throws.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;


using Xamarin.Forms;

using DorraTra.Models.Data.API.Navision.Tables.AlmeviaRomania;
using DorraTra.Models.Data.API.Navision.Endpoints.AlmeviaRomania.Items.BomComponents;
using static DorraTra.ViewModels.SharedPages.Items.ItemListViewModel;
using Xamarin.CommunityToolkit.Helpers;
using DorraTra.Models.Data.API.Image.Post;
using Plugin.Media.Abstractions;

namespace DorraTra.ViewModels.SharedPages.BomComponents
{
    public class BomComponentListViewModel : BaseViewModel
    {

        #region Event Setup
        public delegate void ItemSelectedHandler(Production_BOM_Line Component);
        /// <summary>
        /// Raised with the chosen line each time SelectedComponent is set to a non-null value;
        /// clearing the selection raises nothing.
        /// </summary>
        public event ItemSelectedHandler ItemSelected;
        #endregion

        #region Private Variables
        private string productionBomNo;
        public string ProductionBomNo
        {
            get => productionBomNo;
            set => SetProperty(ref productionBomNo, value);
        }

        private List<Production_BOM_Line> components;
        public List<Production_BOM_Line> Components
        {
            get
            {
                return components;
            }
            set
            {
                SetProperty(ref components, value);

                // A null or empty list sets NoItems true, so a fetch that returns zero lines shows
                // the empty state, while for example three lines set it false.
                if (value == null || value.Count == 0)
                {
                    NoItems = true;
                    return;
                }
                else
                    NoItems = false;

            }
        }

        private Production_BOM_Line selectedComponent;
        public Production_BOM_Line SelectedComponent
        {
            get => selectedComponent;
            set
            {
                SetProperty(ref selectedComponent, value);

                if (value == null)
                    return;

                ItemSelected?.Invoke(value);
            }
        }

        private bool noItems;
        public bool NoItems
        {
            get => noItems;
            set => SetProperty(ref noItems, value);
        }
        #endregion

        #region Constructors
        public BomComponentListViewModel(List<Production_BOM_Line> _components)
        {
            this.Components = _components;
        }
        /// <summary>
        /// Components stays null here and NoItems keeps its default false until Search runs and
        /// assigns the result.
        /// </summary>
        public BomComponentListViewModel(string _productionBomNo)
        {
            this.ProductionBomNo = _productionBomNo;
        }
        #endregion

        #region Search
        public async Task Search()
        {
            try
            {
                IsBusy = true;

                // The list is cleared during the fetch; the null assignment just set NoItems true,
                // so it is reset to false to keep the empty state hidden while loading.
                Components = null;
                NoItems = false;

                // The result goes through the Components setter, which decides NoItems from what
                // came back.
                Components = await new Models.Data.API.Navision.Endpoints.AlmeviaRomania.Items.BomComponents.Request(ProductionBomNo).GetResponseAsync();
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                IsBusy = false;
            }

        }

        #endregion
    }
}
