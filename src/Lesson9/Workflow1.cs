/*
 * Builds this workflow's activity tree by reading its compiled XAML from an embedded resource onto
 * this instance, which exposes an album id input and track list and track count outputs. The
 * constructor and ISupportInitialize.EndInit both call InitializeComponent, which loads only once
 * per instance because of _contentLoaded. FindResource picks the resource name, and a shared
 * schema context resolves the types the XAML names.
 */
using System;
using System.Activities;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Xaml;
using System.Xml;

namespace Lesson9
{
    [ComVisible(false)]
    public class Workflow1 : Activity, ISupportInitialize
    {
        /// <summary>
        /// Set before loading, so the calls from the constructor and from EndInit do not load the
        /// XAML twice.
        /// </summary>
        bool _contentLoaded;

        private InArgument<int> _aAlbumId;

        private OutArgument<List<ChinookEntityLibrary.Track>> _aTrackList;

        private OutArgument<int> _aTrackCount;

        #region Properties

        public InArgument<int> aAlbumId
        {
            get
            {
                return this._aAlbumId;
            }

            set
            {
                this._aAlbumId = value;
            }
        }

        public OutArgument<List<ChinookEntityLibrary.Track>> aTrackList
        {
            get
            {
                return this._aTrackList;
            }

            set
            {
                this._aTrackList = value;
            }
        }

        public OutArgument<int> aTrackCount
        {
            get
            {
                return this._aTrackCount;
            }

            set
            {
                this._aTrackCount = value;
            }
        }
        #endregion
        public Workflow1()
        {
            this.InitializeComponent();
        }

        [DebuggerNonUserCode()]
        public void InitializeComponent()
        {
            if (_contentLoaded)
            {
                return;
            }
            _contentLoaded = true;
            string resourceName = FindResource();
            Stream stream = typeof(Workflow1).Assembly.GetManifestResourceStream(resourceName);
            XmlReader reader = null;
            XamlReader xamlReader = null;
            XamlObjectWriter writer = null;
            try
            {
                XamlSchemaContext sc = XamlStaticHelperNamespace._XamlStaticHelper.SchemaContext;
                reader = XmlReader.Create(stream);
                XamlXmlReaderSettings xamlXmlReaderSettings = new XamlXmlReaderSettings();
                xamlXmlReaderSettings.LocalAssembly = Assembly.GetExecutingAssembly();
                xamlXmlReaderSettings.AllowProtectedMembersOnRoot = true;
                xamlReader = new XamlXmlReader(reader, sc, xamlXmlReaderSettings);
                XamlObjectWriterSettings xamlObjectWriterSettings = new XamlObjectWriterSettings();
                xamlObjectWriterSettings.RootObjectInstance = this;
                xamlObjectWriterSettings.AccessLevel = System.Xaml.Permissions.XamlAccessLevel.PrivateAccessTo(typeof(Workflow1));
                writer = new XamlObjectWriter(sc, xamlObjectWriterSettings);
                XamlServices.Transform(xamlReader, writer);
            }
            finally
            {
                if (reader != null)
                {
                    (reader as IDisposable).Dispose();
                }
                if (xamlReader != null)
                {
                    (xamlReader as IDisposable).Dispose();
                }
                if (writer != null)
                {
                    (writer as IDisposable).Dispose();
                }
            }
        }

        private string FindResource()
        {
            string[] resources = typeof(Workflow1).Assembly.GetManifestResourceNames();
            int i;
            for (i = 0; i < resources.Length; i = (i + 1))
            {
                string resource = resources[i];
                // Accepts any name containing .Workflow1.g.xaml or exactly Workflow1.g.xaml; the
                // first match in manifest order is returned.
                if ((resource.Contains(".Workflow1.g.xaml") || resource.Equals("Workflow1.g.xaml")))
                {
                    return resource;
                }
            }
            throw new System.InvalidOperationException("Resource not found.");
        }

        void ISupportInitialize.BeginInit()
        {
        }

        void ISupportInitialize.EndInit()
        {
            this.InitializeComponent();
        }
    }
}
