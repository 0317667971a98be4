/*
 * Holds an in-memory model of a package manifest and its extension points as plain public fields,
 * with no behavior beyond TargetOsList. A Manifest creates its identity, properties, resources,
 * prerequisites, application list, extensions and extension configuration when constructed, so
 * those can be filled at once. AssetIntelligence and many nested references stay null until
 * something assigns them. Extensions pairs a Has flag with a list for each kind of extension, and
 * nothing here links a flag to its list. Several nested members are structs held in fields, so
 * their fields are assigned in place through the owning object.
 */
using System.Collections.Generic;

namespace AppV_SelfServe.Classes.AppVManifest
{
    /// <summary>
    /// Records, per architecture, which operating systems are marked, as bool fields in two
    /// structs. The x64 set has two entries, Server2008R2 and Server2012, with no x86 counterpart,
    /// so the twelve flags are not symmetric.
    /// </summary>
    public class TargetOsList
    {
        // these will default to unassigned (false) representing untested OS unless dictated by config
        public Targetsx86 targetsX86;
        public Targetsx64 targetsX64;
        /// <summary>
        /// A new instance starts with all twelve flags false.
        /// </summary>
        public TargetOsList()
        {
            ClearAll();
        }
        /// <summary>
        /// most used; false will overshadow x64 tested (true) OSes because there's so few of them tested
        /// </summary>
        /// <param name="value"></param>
        public void SetAllToValue(bool value)
        {
            // Writes the same value to all five x86 flags and all seven x64 flags. SetAll and
            // ClearAll only call this with true and false, so a flag added to either struct must
            // also be added here or those helpers will skip it.
            targetsX86.Vista = value;
            targetsX86.Windows7 = value;
            targetsX86.Windows8 = value;
            targetsX86.Server2003 = value;
            targetsX86.Server2008 = value;
            targetsX64.Vista = value;
            targetsX64.Windows7 = value;
            targetsX64.Windows8 = value;
            targetsX64.Server2003 = value;
            targetsX64.Server2008 = value;
            targetsX64.Server2008R2 = value;
            targetsX64.Server2012 = value;
        }
        /// <summary>
        /// Marks every tracked OS on both architectures.
        /// </summary>
        public void SetAll()
        {
            SetAllToValue(true);
        }
        public void ClearAll()
        {
            SetAllToValue(false);
        }
        public override string ToString()
        {
            // Builds a comma-separated list of the flags that are true: x86 entries first in
            // struct order, then x64 entries.
            string _tmp = "";
            if (targetsX86.Vista) _tmp += "Vistax86, ";
            if (targetsX86.Windows7) _tmp += "Windows7x86, ";
            if (targetsX86.Windows8) _tmp += "Windows8x86, ";
            if (targetsX86.Server2003) _tmp += "Server2003x86, ";
            if (targetsX86.Server2008) _tmp += "Server2008x86, ";
            if (targetsX64.Vista) _tmp += "Vistax64, ";
            if (targetsX64.Windows7) _tmp += "Windows7x64, ";
            if (targetsX64.Windows8) _tmp += "Windows8x64, ";
            if (targetsX64.Server2003) _tmp += "Server2003x64, ";
            if (targetsX64.Server2008) _tmp += "Server2008x64, ";
            // These two entries carry no architecture suffix in the output, unlike every other x64
            // entry.
            if (targetsX64.Server2008R2) _tmp += "Server2008R2, ";
            if (targetsX64.Server2012) _tmp += "Server2012, ";
            // Strips the trailing separator. With only Windows7 x86 and Server2012 set, the text
            // grows to "Windows7x86, Server2012, " and is trimmed to "Windows7x86, Server2012".
            // With nothing set, the result stays an empty string.
            if (_tmp.EndsWith(", ")) _tmp = _tmp.Remove(_tmp.Length - 2);
            return _tmp;
        }
        /// <summary>
        /// Value type, so copying a Targetsx86 copies its flags, and changes made to the copy do
        /// not reach the TargetOsList.
        /// </summary>
        public struct Targetsx86
        {
            public bool Vista;
            public bool Windows7;
            public bool Windows8;
            public bool Server2003;
            public bool Server2008;
        }
        public struct Targetsx64
        {
            public bool Vista;
            public bool Windows7;
            public bool Windows8;
            public bool Server2003;
            public bool Server2008;
            public bool Server2008R2;
            public bool Server2012;
        }
    }
    /// <summary>
    /// this is the main data structure for most all the AppV_Manifest data
    /// </summary>
    public class Manifest
    {
        // Not an APPV_MANIFEST.XML member, but must be collected from AppVManifest but also must exist if Manifest doesn't exist... whole different place :(
        public AssetIntelligenceProperties AssetIntelligence;

        /// <summary>
        /// Every section from here down is created with the Manifest, so reading code can
        /// dereference them without null checks. AssetIntelligence above has no initializer and
        /// stays null until assigned.
        /// </summary>
        public Identity identity = new Identity();
        public Properties properties = new Properties();
        public Resources resources = new Resources();
        public Prerequisites prerequisites = new Prerequisites();
        /// <summary>
        /// Starts as an empty list and holds one entry per application.
        /// </summary>
        public List<Application> Applications = new List<Application>();
        public Extensions extensions = new Extensions();
        public ExtensionsConfiguration extensionsconfiguration = new ExtensionsConfiguration();
    }
    public class Identity
    {
        public string Name;
        public string Publisher;
        public string Version;
        public string PackageId;
        public string VersionId;
    }
    public class Properties
    {
        public string DisplayName;
        public string PublisherDisplayName;
        public string Description;
        public string Logo;
        public string AppVPackageDescription;
    }
    public class Resources
    {
        public string Language;
    }
    public class Prerequisites
    {
        public string OsMinVersion;
        public string OsMaxVersionTested;
        public bool SequencedOnX64;
        /// <summary>
        /// Has no initializer, so it stays null until assigned. AllOsAreOK is a separate flag that
        /// starts true and is not derived from this list.
        /// </summary>
        public TargetOsList targetOsList;
        public bool AllOsAreOK = true;   // easy read status
    }
    public class Application
    {
        public string target;
        /// <summary>
        /// Struct field, so name and version start null and can be assigned in place through an
        /// Application reference.
        /// </summary>
        public VisualElements visualelements;
        public string id;
        public string origin;
        public bool targetinpackage;
        public struct VisualElements
        {
            public string name;
            public string version;
        }
    }
    // Start Extended Stuff... Left out many of the common and the very esoteric.  Included unknownInternal set of tags.
    // At least a bit of everything should be included to make finding things easier if ever used
    // each is aggregated (I think that's the right verb)...  so they are consolidated instead of one object per class per found existance
    public class DdeExec
    {
        public string application;
        public string topic;
        public string ddecommand;
        public string ifexec;
        public string noactivatehandler;
    }
    public class ShellCommandFtaStyle // INTENTIONALLY conflated (LOGICAL) single FileTypeAssociation (ShellCommand) & single UrlProtocol (applicationurlprotocol) data object.
    {
        public string applicationid;
        public string name;
        public string friendlyname;
        public string commandline;
        /// <summary>
        /// Null unless assigned, so a command may carry no DdeExec at all.
        /// </summary>
        public DdeExec DdeExec;
        public string extended;
    }
    public class ShellCommandsFtaStyle // INTENTIONALLY conflated (LOGICAL) single FileTypeAssociation & single UrlProtocol & and the ShellCommands they include.
    {
        /// <summary>
        /// Has no initializer, so it is null until a list is assigned; code that adds commands must
        /// create the list first.
        /// </summary>
        public List<ShellCommandFtaStyle> shellcommands;
        public string DefaultCommand;
    }
    public class ShellNewFtaStyle
    {
        public string NullFile;
    }
    public class ProgIdShellNewFtaStyle
    {
        public string NullFile;
    }
    public class FileTypeAssociation
    {
        public FileExtension fileextension;
        public ProgIdFtaStyle progid;
        /// <summary>
        /// These nested structs live inside the class's fields, so each FileTypeAssociation owns
        /// its own copies and deep members such as fileextension.previewHandler.classid can be set
        /// in place.
        /// </summary>
        public struct FileExtension
        {
            public string name;
            public string progrid;
            public string mimeassociation;
            public string contenttype;
            public string perceivedtype;
            public PreviewHandler previewHandler;
            public OpenWithProgId openwithProgId;
        }
        public struct OpenWithProgId
        {
            public string progid;
        }
        public struct PreviewHandler
        {
            public string classid;
        }
        public struct ProgIdFtaStyle
        {
            public string name;
            public string description;
            public string friendlytypename;
            public string editflags;
            public string defaulticon;
            public string currentversionprogid;
            public string appusermodelid;
            public ShellCommandsFtaStyle shellcommandsHolder;
            public string infotip;
            public string browserflags;
        }
        public ShellNewFtaStyle shellnew;
        public ProgIdShellNewFtaStyle progidshellnew;
        // ApplicationInitialAction not supported in this tool; it is not often used, and is often subserviant to availability and per-user applicability (this launch tool)

        // this should not be critical, but could be an issue for a small number of packages with many associations... need it for xml object structure
        public FileTypeAssociation()
        {
            // Sets the fileextension and progid string members to null. infotip, browserflags,
            // shellnew and progidshellnew are not touched here and keep their default null.
            fileextension.name = null; fileextension.progrid = null; fileextension.mimeassociation = null; fileextension.contenttype = null; fileextension.perceivedtype = null;
            fileextension.previewHandler.classid = null;
            fileextension.openwithProgId.progid = null;
            progid.name = null; progid.description = null; progid.friendlytypename = null; progid.editflags = null; progid.defaulticon = null; progid.currentversionprogid = null;
            // shellcommandsHolder is a class reference inside the struct. Each FileTypeAssociation
            // therefore needs its own ShellCommandsFtaStyle created before any commands are added.
            progid.shellcommandsHolder = null;
        }
    }
    public class UrlProtocol
    {
        public string name;
        public ApplicationUrlProtocol applicationurlprotocol;
        public struct ApplicationUrlProtocol
        {
            public string description;
            public string defaulticon;
            public string friendlytypename;
            public string editflags;
            public ShellCommandsFtaStyle shellcommandsHolder;
            public string shellfolder;
            public string sourcefilter;
        }
        // this should not be critical, but could be an issue for a small number of packages with many associations... need it for xml object structure
        public UrlProtocol()
        {
            // Follows the same pattern as FileTypeAssociation: name and the listed
            // applicationurlprotocol members become null, while shellfolder and sourcefilter keep
            // their default null.
            name = null;
            applicationurlprotocol.description = null;
            applicationurlprotocol.defaulticon = null;
            applicationurlprotocol.friendlytypename = null;
            applicationurlprotocol.editflags = null;
            applicationurlprotocol.shellcommandsHolder = null;
        }
    }

    public class ComInprocServer
    {
        public string library;
        public string threadingmodel;
        public string class_string;
        public string assembly;
        public string runtimeversion;
    }
    public class ComLocalServer
    {
        public string commandline;
        public string serverexecutable;
    }
    public class ComFormat
    {
        public string index;
        public string value;
    }
    public class ComDataFormat
    {
        public string Default;
        /// <summary>
        /// Created empty, unlike the lists on ComMiscStatus, ComInterface, Comx86 and Comx64, which
        /// start null.
        /// </summary>
        public List<ComFormat> FormatsList = new List<ComFormat>();
    }
    public class ComAspect
    {
        public string aspectvalue;
        public string olemisc;
    }
    public class ComMiscStatus
    {
        public string Default;
        /// <summary>
        /// Null until assigned.
        /// </summary>
        public List<ComAspect> AspectList;
    }
    public class ComVerb
    {
        public string Index;
        public string Value;
    }
    public class ComConversion
    {
        public string Readable;
        public string ReadWritable;
    }
    public class ComClass
    {
        public string classid;
        public string name;
        public string progid;
        public string versionindependentprogid;
        public string typelibraryid;
        public ComInprocServer inprocserver;
        public string inprochandler;
        public ComLocalServer localserver;
        public string shortdisplayname;
        public string applicationname;
        public ComDataFormat DataFormat;
        public string defaulticon;
        public string insertableobject;
        public ComMiscStatus MiscStatus;
        /// <summary>
        /// VerbList, DataFormat, MiscStatus, inprocserver, localserver and conversion all start
        /// null, so a class entry may carry any subset of them.
        /// </summary>
        public List<ComVerb> VerbList;
        public string defaultextension;
        public string activexcontrol;
        public string toolboxbitmap32;
        public string version;
        public string displayname;
        public string disablelowilprocessisolation;
        public string autotreatas;
        public string treatas;
        public string appid;
        public string autoconvertto;
        public ComConversion conversion;
    }
    public class ComInterface
    {
        public string interfaceid;
        public string description;
        /// <summary>
        /// Plain int, so an unset count reads as 0 rather than null.
        /// </summary>
        public int nummethods;
        public string proxystubclassid;
        public List<ComTypeLibrary> TypeLibraryList;
        public string baseinterface;
    }
    public class ComStdFileEditingProtocol
    {
        public string server;
        public List<ComVerb> verblist;

    }
    /// <summary>
    /// Comx86 and Comx64 have identical shapes, and both of their lists start null.
    /// </summary>
    public class Comx86
    {
        public List<ComClass> comclasslist;
        public List<ComInterface> cominterfacelist;
    }
    public class Comx64
    {
        public List<ComClass> comclasslist;
        public List<ComInterface> cominterfacelist;
    }
    public class ComProgId
    {
        public string name;
        public string description;
        public string classid;
        public string currentversionprogid;
        public string insertableobject;
        public ComStdFileEditingProtocol StdFileEditingProtocol;
    }
    public class ComAppId
    {
        public string name;
        public string runas;
    }
    public class ComTypeLibraryVersionLibrary
    {
        public string index;
        public string win32;
        public string win64;
    }
    public class ComTypeLibraryVersion
    {
        public string versionnumber;
        public string name;
        public string flags;
        public string helpdirectory;
        /// <summary>
        /// Created empty, as is versions on ComTypeLibrary, so entries can be appended at once.
        /// </summary>
        public List<ComTypeLibraryVersionLibrary> libraries = new List<ComTypeLibraryVersionLibrary>();
    }
    public class ComTypeLibrary
    {
        public string TypeLibraryId;
        public string versionnumber;
        public List<ComTypeLibraryVersion> versions = new List<ComTypeLibraryVersion>();
    }

    public class ComObject
    {
        /// <summary>
        /// Both architecture sections start null, while the ProgId, AppId and TypeLibrary lists
        /// below start empty.
        /// </summary>
        public Comx86 typex86;
        public Comx64 typex64;
        public List<ComProgId> ProgIdList = new List<ComProgId>();
        public List<ComAppId> AppIdList = new List<ComAppId>();
        public List<ComTypeLibrary> TypeLibraries =  new List<ComTypeLibrary>();
    }


    // APP CAPABILITIES STUFF
    public class ApplicationCabilitiesReference
    {
        public string name;
        public string path;
    }
    public class ACFileAssociation
    {
        public string extension;
        public string progid;
    }
    public class ACMimeAssociation
    {
        public string type;
        public string progid;
    }
    public class ACUrlAssociation
    {
        public string scheme;
        public string progid;
    }
    public class ApplicationCapability
    {
        //note the Sanitized Manifest data drops the Application Capability Name for App_Paths.  retained if orig include included
        public string name;
        public string descrption;
        public string emailsoftwareclient;
        /// <summary>
        /// The three association lists start empty; each entry maps one extension, MIME type or URL
        /// scheme to a progid.
        /// </summary>
        public List<ACFileAssociation> FileAssociationList = new List<ACFileAssociation>();
        public List<ACMimeAssociation> MimeAssociationList = new List<ACMimeAssociation>();
        public List<ACUrlAssociation> UrlAssociationList = new List<ACUrlAssociation>();
    }
    public class ApplicationCapabilitiesGroup
    {
        public List<ApplicationCapability> capabilitieslist = new List<ApplicationCapability>();
    }

    public class ApplicationCapabilities
    {
        /// <summary>
        /// Both parts are created with the object, so capabilitygroup.capabilitieslist is usable
        /// straight away.
        /// </summary>
        public ApplicationCabilitiesReference reference = new ApplicationCabilitiesReference();
        public ApplicationCapabilitiesGroup capabilitygroup = new ApplicationCapabilitiesGroup();
    }

    // SoftwareClients
    public class ScRegistrationCommands
    {
        public string reinstall;
        public string hideicons;
        public string showicons;
    }
    public class ScInstallationInformation
    {
        public string iconvisible;
        public string oemsettings;
        /// <summary>
        /// Created eagerly, so InstallationInformation.RegistrationCommands is non-null on a
        /// freshly built object.
        /// </summary>
        public ScRegistrationCommands RegistrationCommands = new ScRegistrationCommands();
    }
    public class ScShellCommands
    {
        public string ApplicationId;
        public string Open;
    }
    public class ScMailToProtocol
    {
        public string description;
        public string editflags;
        public string defaulticon;
        public ScShellCommands shellcommands = new ScShellCommands();
    }
    public class ScEmail
    {
        public string name;
        public string description;
        public string defaulticon;
        public string mapilibrary;
        public string extendedmapilibrary;
        /// <summary>
        /// Starts false and becomes true only by explicit assignment.
        /// </summary>
        public bool MakeDefault = false;
        public ScInstallationInformation InstallationInformation = new ScInstallationInformation();
        public ScShellCommands ShellCommands = new ScShellCommands();
        public ScMailToProtocol MailToProtocol = new ScMailToProtocol();
    }
    public class ScBrowser
    {
        public string name;
        public string description;
        public string defaulticon;
        public bool MakeDefault = false;
        public ScInstallationInformation InstallationInformation = new ScInstallationInformation();
        public ScShellCommands ShellCommands = new ScShellCommands();
    }
    public class SoftwareClient
    {
        /// <summary>
        /// Both clients are built along with their nested parts, so a new SoftwareClient has an
        /// Email and a Browser even when only one is described. Check their fields, not the
        /// references, to tell which is present.
        /// </summary>
        public ScEmail Email = new ScEmail();
        public ScBrowser Browser = new ScBrowser();
    }

    //  Shortcuts
    public class Shortcut
    {
        public string file;
        public string target;
        public string icon;
        public string arguments;
        public string workingdirectory;
        public string description;
        public string appusermodelid;
        public string showcommand;
        public string applicationid;
        public string hotkey;
        public string aumefsini;
    }

    //  Fonts
    public class Font
    {
        public string path;
    }

    //Services and SubServices
     public class DependentService
    {
        public string name;
    }
    public class Service
    {
        public string name;
        public string displayname;
        public string description;
        public string imagepath;
        public string starttype;
        public string servicetype;
        public string objectname;
        /// <summary>
        /// Created empty, so a service with no dependencies keeps an empty list rather than null.
        /// </summary>
        public List<DependentService> dependentServiceList = new List<DependentService>();
    }

    //  Storage
    public class Object
    {
        /// <summary>
        /// Inside this namespace the simple name Object resolves to this class before
        /// System.Object, so List&lt;Object&gt; in Extensions is a list of these entries. The
        /// keyword object still means System.Object.
        /// </summary>
        public string name;
        // NOT STORING CONTENTS, since file is still in the UNC, we do not overwrite registry, file pulled from UNC if user runs this item
        public bool notisolate;
    }

    //  System Environment Variables
    public class EnvironmentVariableIncludeChange
    {
        public bool isInclude;
        public string name;
        public string value;
    }

    // Extensions main construct  
    // Note:  We DO NOT collect the current user app_path... First off this is most rare, and at least have a little extra work to store the info.
    public class Extensions
    {
        /// <summary>
        /// Each Has flag starts false and is set independently of its list below. A non-empty list
        /// can sit beside a false flag unless whoever fills the list also sets the flag.
        /// </summary>
        public bool HasAppPaths = false;
        public bool HasShortcuts = false;
        public bool HasFileTypeAssociations = false;
        public bool HasComObjects = false;
        public bool HasUrlProtocols = false;
        public bool HasApplicationCapabilities = false;
        public bool HasSoftwareClients = false;
        public bool HasFonts = false;
        public bool HasServices = false;
        public bool HasObjects = false;
        public bool HasEnvironmentVariables = false;
        /// <summary>
        /// Instantiated with the object, so it is non-null on a new Extensions.
        /// </summary>
        public AppPathList ManifestAppPathList = new AppPathList();
        public List<FileTypeAssociation> FileTypeAssociationList = new List<FileTypeAssociation>();
        public List<ComObject> ComObjectlist = new List<ComObject>();
        public List<UrlProtocol> UrlProtocolList = new List<UrlProtocol>();
        public List<ApplicationCapabilities> ApplicationCapabilitiesList = new List<ApplicationCapabilities>();
        public List<SoftwareClient> SoftwareClientList = new List<SoftwareClient>();
        public List<Shortcut> ShortcutList = new List<Shortcut>();
        public List<Font> FontList = new List<Font>();
        public List<Service> ServiceList = new List<Service>();
        public List<Object> ObjectList = new List<Object>();
        public List<EnvironmentVariableIncludeChange> EnvironmentVarIncludes = new List<EnvironmentVariableIncludeChange>();
    }
    public class ExtensionsConfiguration
    {
        /// <summary>
        /// Kept as one string rather than parsed into members.
        /// </summary>
        public string unknownInternal;
    }


}
