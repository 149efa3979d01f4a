using System;
using System.Resources;
using System.Collections;
using System.Reflection;
using System.Globalization;
using System.Threading;

namespace Fendevan.Common 
{
	/// <summary>
	/// Class for handling .resx resource file translation
	/// </summary>
	public abstract class TranslatorResource
	{
        /// <summary>
        /// Fendevan resources dll
        /// </summary>
        public const string FENDEVAN_RESOURCES_DLL		= "FendevanResources.dll";
        /// <summary>
        /// Fendevan resource services dll
        /// </summary>
        public const string CLIENT_SERVICES_RES_DLL = "ClientServicesRes.dll";

        /// <summary>
        /// Fendevan scenario dll
        /// </summary>
        public const string CLIENT_SCENARIO_RES_DLL   = "ClientScenarioRes.dll";

        /// <summary>
        /// Fendevan resource (.NET 2.0)
        /// </summary>
        public const string FENDEVAN_RESOURCES		    = "FendevanResources";

        /// <summary>
        /// Fendevan Client resource (.NET 2.0)
        /// </summary>
        public const string CLIENT_SCENARIO_RES = "ClientScenarioRes";


        #region MEMBERS

		/// <summary>
		/// ErrorHolder instance
		/// </summary>
		protected ErrorHolder m_Error = null;

        /// <summary>
        /// Static error holder for this class
        /// </summary>
		private static ErrorHolder m_err = null;

        /// <summary>
        /// Trace file
        /// </summary>
        public static ASTraces Log = null;

        /// <summary>
        /// Determine if the translation will be written in a trace file.
        /// </summary>
        public static bool LogTranslations    = false;

        /// <summary>
        /// Dictionary of assemblies
        /// </summary>
        private static Hashtable m_HTResourceAssemblies = new Hashtable();
		#endregion

		#region CONTRUSTORS / DESTRUCTORS / DISPOSE

		/// <summary>
		/// Static constructor
		/// </summary>
		static TranslatorResource()
		{
			// The static error holder is created here so every static lookup below can record
			// failures before any instance exists.
			m_err = new ErrorHolder();
		}

        /// <summary>
        /// Methode called at the end, where Dispose(true) is called.
        /// </summary>
        public void Dispose()
        {
            // The finalizer still runs after this call, so an override of Dispose(bool) is called
            // once with true and later again with false and has to tolerate both.
            Dispose(true);
        }

        /// <summary>
        /// Destructor
        /// </summary>
        ~TranslatorResource() 
        {
            Dispose(false);
        }

        /// <summary>
        /// Abstract method overriden in derived classes
        /// </summary>
        /// <param name="disposing"></param>
        protected abstract void Dispose(bool disposing);

		#endregion
		
        #region PUBLIC METHODS

        /// <summary>
        /// Try to find an existing assembly with resources already loaded, return null if not found.
        /// </summary>
        /// <param name="p_sResourceDLL">Assembly name</param>
        /// <param name="p_sLocationResource">Resource location</param>
        /// <returns>the resource manager for the given resource</returns>
        private static ResourceManager SearchResourceManager( string p_sResourceDLL , string p_sLocationResource )
        {
            try
            {
                // Null or empty names return null without touching the cache, so no entry is ever
                // stored under an empty key.
                if (p_sLocationResource == null || p_sResourceDLL == null || p_sLocationResource.Length == 0 || p_sResourceDLL.Length == 0)
                    return null;
                // The lock spans both the lookup and the load, so two threads asking for the same
                // DLL load it once and share one AssemblyResources; page lookups inside it are
                // serialized by the same lock.
                lock (m_HTResourceAssemblies)
                {
                    AssemblyResources resources = (AssemblyResources)m_HTResourceAssemblies[p_sResourceDLL];

                    if (resources == null)
                    {
                        resources = new AssemblyResources(p_sResourceDLL);
                        // Remove first so Add cannot fail on a key that is already present.
                        m_HTResourceAssemblies.Remove(p_sResourceDLL);
                        m_HTResourceAssemblies.Add(p_sResourceDLL, resources);
                    }
                    return resources[p_sLocationResource];
                }
            }
            catch (System.Exception e)
            {
                // A failed load, for instance a missing file, is reported through m_err and is not
                // cached, so the next call tries to load it again.
                m_err.FillWithException(e);
                return null;
            }

        }


        /// <summary>
        /// Get all internal key words from a given resource page.
        /// </summary>
        /// <param name="p_sResourceDLL">the assembly where the page is</param>
        /// <param name="pLocation">the location of the page ex : "ClientScenario_res.Client_StringMessages"</param>
        /// <returns></returns>
        public static string[] GetAllInternalKeys(string p_sResourceDLL, string pLocation)
        {
            // The Hashtable only deduplicates keys; its values are ignored and the returned order
            // is not defined.
            Hashtable htRes = new Hashtable();

            try
            {
                ResourceManager resPage = SearchResourceManager(p_sResourceDLL, pLocation);
                if (resPage != null)
                {
                    // Reads the invariant set only, loading it if needed; keys that exist solely
                    // in a culture-specific set are not listed.
                    ResourceSet resSet = resPage.GetResourceSet(CultureInfo.InvariantCulture, true, false);
                    if (resSet != null)
                    {
                        IDictionaryEnumerator enumer = resSet.GetEnumerator();
                        while (enumer.MoveNext())
                        {
                            htRes.Remove(enumer.Key);
                            htRes.Add(enumer.Key, 0);
                        }
                        resSet = null;
                    }
                }
            }
            catch
            {
            }
            // create the function return
            string[] sReturn = new string[htRes.Count];
            // Any failure above leaves the table empty, so the caller gets a zero-length array,
            // never null.
            if (htRes.Count != 0)
                htRes.Keys.CopyTo(sReturn, 0);
            return sReturn;
        }

		/// <summary>
		/// Try translating in the given language.
		/// </summary>
		/// <param name="l_resPage">the resource manager of the resource page where is the key</param>
		/// <param name="l_cultInfo">the culture information</param>
		/// <param name="CodeDict">the internal code to translate</param>
		/// <param name="CodeReturn">the strin for the translation</param>
		/// <returns></returns>
        private static bool GetTranslatedValue(ResourceManager l_resPage, CultureInfo l_cultInfo, string CodeDict, ref string CodeReturn)
        {
            bool bReturn = false;
            // Keys are upper-cased before lookup and GetString compares case-sensitively by
            // default, so resource names must be stored in upper case. On a miss the upper-cased
            // key, not the caller's spelling, is returned.
            CodeDict = CodeDict.ToUpper();
            string sResult;
            try
            {
                sResult = l_resPage.GetString(CodeDict, l_cultInfo);
                if (sResult != null && sResult.Length != 0)
                {
                    bReturn = true;
                    CodeReturn = sResult;
                }
                else
                    CodeReturn = CodeDict;
            }
            catch
            {
                CodeReturn = CodeDict;
            }
            // Log must be set whenever LogTranslations is true; an entry is written for misses as
            // well as hits.
            if (LogTranslations)
                Log.Write(l_resPage.BaseName, " Dictionary code: " + CodeDict + " Translation for language " + l_cultInfo.ToString() + " : " + CodeReturn);
            return bReturn;
        }

		/// <summary>
		/// ResourceManager correspondending to resource page
		/// </summary>
		/// <param name="strRetDLL"></param>
		/// <param name="strRetLocation"></param>
		/// <param name="l_resPage"></param>
		/// <returns></returns>
        private static bool ValidateResPage(string strRetDLL, string strRetLocation, ref ResourceManager l_resPage)
        {
            // The result is inverted: true means the page could not be found, and l_resPage is
            // then null.
            bool bRet = false;
            ResourceManager resPage = SearchResourceManager(strRetDLL, strRetLocation);
            if (resPage == null)
            {
                m_err.FillWithError("Unable to find resource page : " + strRetLocation);
                bRet = true;
            }
            l_resPage = resPage;
            return bRet;
        }

		/// <summary>
		/// Translation in current language
		/// </summary>
		/// <param name="p_sResourceDLL"></param>
		/// <param name="Location"></param>
		/// <param name="CodeDict"></param>
		/// <returns></returns>
		public static string TranslateCurrentLang( string p_sResourceDLL , string Location , string CodeDict )
		{
			// Uses the UI culture name of the calling thread, for example "fr-FR", so results can
			// differ between threads.
			return Translate(p_sResourceDLL, Location, CodeDict, Thread.CurrentThread.CurrentUICulture.ToString());
		}
     

        /// <summary>
        /// Translate the given key in the resource with a given language.
        /// </summary>
        /// <param name="p_sResourceDLL">the assembly where the page is</param>
        /// <param name="Location">the location of the resource page "ClientScenario_res.Client_StringMessages"</param>
        /// <param name="CodeDict">the key to translate</param>
        /// <param name="prefix_lang">the language to use</param>
        /// <returns></returns>
        public static string Translate(string p_sResourceDLL, string Location, string CodeDict, string prefix_lang)
        {
            // An unknown culture name, or a null DLL or location, throws out of this method
            // instead of returning the key.
            string CodeReturn = "";
            bool bTranslated = false;
            bool bError = false;
            ResourceManager l_resPage = null;

            // specific culture info (to not get default Neutral culture)
            CultureInfo l_SpecificCultInfo = new CultureInfo(prefix_lang);

            // select valid values

            string ClientScen_res = CLIENT_SCENARIO_RES_DLL.Substring(0, CLIENT_SCENARIO_RES_DLL.Length - 4);
            // Both names drop their last four characters, the ".dll" extension, so p_sResourceDLL
            // must be at least four characters long. Example: "FendevanResources.dll" with
            // location "FendevanResources.Resource_RegCard" gives the override location
            // "ClientScenarioRes.Resource_RegCard".
            string Base_res = p_sResourceDLL.Substring(0, p_sResourceDLL.Length - 4);
            string BaseLocation = Location.Replace(Base_res, ClientScen_res);
                          
            // Four attempts in this order: the ClientScenarioRes page in the requested culture,
            // the same page invariant, then the caller's DLL and page in the requested culture,
            // then invariant. Index i covers 0 and 1 in the first stage and 2 and 3 in the second.
            string[] sDLLTrans = new string[] { CLIENT_SCENARIO_RES_DLL, CLIENT_SCENARIO_RES_DLL, p_sResourceDLL, p_sResourceDLL };
            string[] sLocationTrans = new string[] { BaseLocation, BaseLocation, Location, Location };
            CultureInfo[] culInfoTrans = new CultureInfo[] { l_SpecificCultInfo, CultureInfo.InvariantCulture, l_SpecificCultInfo, CultureInfo.InvariantCulture };

            // if there are results
            if (CodeDict == null || CodeDict.Length == 0)
                bError = true;
            int i = 0;
            // A missing override page only marks bError here; the second stage still runs and
            // replaces bError with its own result.
            bError = bError || ValidateResPage(sDLLTrans[i], sLocationTrans[i], ref l_resPage);
            if (!bError)
            {
                // try with culture specific or invariant
                bTranslated = GetTranslatedValue(l_resPage, culInfoTrans[i], CodeDict, ref CodeReturn);
                if (!bTranslated)
                {
                    // with invariant
                    bTranslated = GetTranslatedValue(l_resPage, culInfoTrans[++i], CodeDict, ref CodeReturn);
                }

            } // if (!bError)
            // The second stage runs whenever the first found no non-empty value, including when
            // the override page is missing.
            if (!bTranslated && CodeDict != null && CodeDict.Length != 0)
            {
                        // try on the default fendevan res dll in culture specific or invariant
                        i = 2;
                        bError = ValidateResPage(sDLLTrans[i], sLocationTrans[i], ref l_resPage);
                        if (!bError)
                        {
                            bTranslated = GetTranslatedValue(l_resPage, culInfoTrans[i], CodeDict, ref CodeReturn);
                            if (!bTranslated)
                            {
                                bTranslated = GetTranslatedValue(l_resPage, culInfoTrans[++i], CodeDict, ref CodeReturn);
                            }
                        }
            }
            // bError now reflects only the last page looked up: if it is missing, the key comes
            // back as passed in; if it was found but had no entry, the upper-cased key is
            // returned. A null or empty key comes back unchanged.
            if (bError)
                CodeReturn = CodeDict;
            return CodeReturn;

        }
		#endregion
	}

    /// <summary>
    /// A class to keep a list of resource pages already loaded
    /// </summary>
    class AssemblyResources
    {
        private Hashtable   m_HTAssemblyResourcePages = null;

        private Assembly    m_Assembly                = null;

        /// <summary>
        /// Default copnstructor - must not been used, use AssemblyResources(string p_sResourceDLL) instead
        /// </summary>
        private AssemblyResources()
        {
            m_HTAssemblyResourcePages = new Hashtable();
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="p_sResourceDLL">the full path of the assembly</param>
        public AssemblyResources(string p_sResourceDLL) : this()
        {
            // The name is passed to Assembly.LoadFrom as given; a load failure propagates to the
            // catch in SearchResourceManager.
            m_Assembly = Assembly.LoadFrom(p_sResourceDLL);
        }

        /// <summary>
        /// Return an existing resource manager or create it and return it if not found.
        /// </summary>
        public ResourceManager this[string p_sPageName]
        {
            get
            {
                try
                {
                    // SearchResourceManager calls this under its lock; the indexer takes no lock
                    // of its own. The page name is the resource base name, for example
                    // "ClientScenario_res.Client_StringMessages".
                    if (p_sPageName == null || p_sPageName.Length == 0)
                        return null;

                    ResourceManager resources = (ResourceManager)m_HTAssemblyResourcePages[p_sPageName];

                    if (resources == null)
                    {
                        // Creating a ResourceManager reads no resources yet, so a wrong page name
                        // shows up only later as a failed lookup.
                        resources = new ResourceManager(p_sPageName, m_Assembly);
                        m_HTAssemblyResourcePages.Remove(p_sPageName);
                        m_HTAssemblyResourcePages.Add(p_sPageName, resources);
                    }
                    return resources;
                }
                catch (System.Exception e)
                {
                    // Errors here go to a fresh ErrorHolder rather than the static one in
                    // TranslatorResource; the caller only sees null.
                    ErrorHolder err = new ErrorHolder();
                    err.FillWithException(e);
                    return null;
                }
            }
        }
    }
}
