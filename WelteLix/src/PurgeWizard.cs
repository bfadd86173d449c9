/*
 * Hosts the remove-files wizard and adds its three pages in this order: welcome, preview, remove
 * files. It owns one purge-information dictionary keyed by backup item ID and exposes it through
 * PurgeInfoDictionary, so every page works on the same instance.
 */
using System.Collections.Generic;
using System;
using System.Windows.Forms;


namespace WelteLix
{
    public partial class PurgeWizard : ZalmeliaBaseWizard
    {
        // --------------------------------------------------------------------
        #region Member Variables

        Dictionary<ushort, PurgeItemInfo> _purgeInfoDictionary;

        #endregion

        // --------------------------------------------------------------------
        #region Construction and Destruction

        public PurgeWizard()
        {
            InitializeComponent();

            // Set up the offset control.
            this.LabelOffsetControl = this.pictureBoxLogo;

            // Created once and never replaced, so a reference kept by a page stays current for the
            // wizard's lifetime.
            _purgeInfoDictionary = new Dictionary<ushort, PurgeItemInfo>();

            this.Pages.Add(new PWWelcomePage());
            this.Pages.Add(new PWPreviewPage());
            this.Pages.Add(new PWPurgePage());
        }

        #endregion

        // --------------------------------------------------------------------
        #region Public Properties

        /// <summary>
        /// Gets the purge information dictionary. The key is the backup item ID
        /// </summary>
        public Dictionary<ushort, PurgeItemInfo> PurgeInfoDictionary
        {
            // Returns the live dictionary and not a copy, so changes made by callers change the
            // wizard's data.
            get { return _purgeInfoDictionary; }
        }

        #endregion

        // --------------------------------------------------------------------
        #region Event Handlers

        private void PurgeWizard_Load(object sender, EventArgs e)
        {
            // The window icon is assigned when the form loads.
            this.Icon = Properties.Resources.ZalmeliaIcon16;
        }

        #endregion




    }
}
