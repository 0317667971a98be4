/*
 * Builds an in-memory Manifest from a package manifest XML stream by walking it once, forward
 * only, with an XmlReader and filling the public manifest field as elements are met. The
 * constructor matches each element by its upper-cased qualified name. It reads Identity attributes
 * in place and hands every other known section to a private parser through ReadSubtree, and those
 * parsers recurse the same way into extensions, COM registrations, shortcuts, file type
 * associations and other nested parts. Leaf parsers return new objects that their caller attaches,
 * while section parsers write straight into manifest, so the result follows document order. Read
 * failures are logged through MainWindow.DumpToEventlog and swallowed, so a damaged document
 * yields a partly filled manifest instead of an exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml;
using AppV_SelfServe.Classes.AppVManifest;

namespace AppV_SelfServe.Classes
{
    /// <summary>
    /// All parsing runs inside the constructor, so an instance is complete as soon as it is built.
    /// The public ParseAComX helpers further down only build and return objects from a reader they
    /// are given, and never write to manifest.
    /// </summary>
    public class AppXManifest
    {
        /// <summary>
        /// Parse result shared by every private parser below. Field initializers run before the
        /// constructor body, so it exists before the first Read. The parsers then write into its
        /// members, such as identity, properties, prerequisites, resources and extensions, without
        /// null checks. Each such member must therefore be non-null when its section is reached, or
        /// the write throws and is logged by the enclosing catch.
        /// </summary>
        public Manifest manifest = new Manifest();

        /// <summary>
        /// Reads from the stream's current position to the end of the document. Bad XML is never
        /// thrown back to the caller: the outer catch logs and returns, and manifest keeps whatever
        /// sections were filled before the failure. A caller therefore cannot tell a complete parse
        /// from a partial one from the constructor alone.
        /// </summary>
        public AppXManifest(Stream fs)
        {
            // Catches what the per-section handlers below do not, chiefly an exception from Read
            // on malformed markup or a stream error. Once one lands here the walk stops for good,
            // so elements after the failing point are never visited.
            try
            {
                // XmlReader.Create with default settings leaves the stream open when the reader is
                // disposed, so the caller still owns fs and must close it. The default settings
                // also refuse a DTD, which shows up as an exception in the outer catch before any
                // element has been read.
                using (XmlReader xmlManifest = XmlReader.Create(fs))
                {
                    // Read visits every node in document order and descends into children unless
                    // something consumed them. After a handler below finishes a section through
                    // ReadSubtree, the shared reader sits at the end of that section. The next
                    // Read therefore moves past it, and the section's inner elements never reach
                    // this switch.
                    while (xmlManifest.Read())
                    {
                        // Only element nodes matter at this level; element text is read by the
                        // section parsers, never here.
                        switch (xmlManifest.NodeType)
                        {
                            case XmlNodeType.Element:
                                // Matching uses the qualified name as written, prefix included,
                                // upper-cased, so "Identity", "identity" and "IDENTITY" all match.
                                // A section that may carry the appv prefix is listed twice, once
                                // bare and once as "APPV:...". A document that binds the same
                                // namespace to any other prefix falls into default instead.
                                switch (xmlManifest.Name.ToUpper())
                                {
                                    //manifest 1.0 //sequencer 4.5 etc
                                    case "PACKAGE":                                        
                                        // Package is the document root. Breaking without consuming
                                        // it lets Read step into its children, which is how every
                                        // section below is reached.
                                        break;
                                    //manifest 1.0
                                    case "ASSETINTELLIGENCE":
                                        // Like Package, the bare and prefixed AssetIntelligence
                                        // wrappers are passed through unconsumed, so their
                                        // AssetIntelligenceProperties child reaches its own case
                                        // below on a later Read.
                                        break;
                                    //manifest 1.5
                                    case "APPV:ASSETINTELLIGENCE":
                                        break;
                                    // Identity carries its data only in attributes. The reader
                                    // stays on the element while they are read, so GetAttribute
                                    // can be called repeatedly without moving it.
                                    case "IDENTITY":
                                        // An Identity with no attributes leaves every identity
                                        // field as Manifest created it.
                                        if (xmlManifest.HasAttributes)
                                        {
                                            //manifest 1.0
                                            try
                                            {
                                                // GetAttribute returns null when the attribute is
                                                // absent, so a missing Name becomes null here rather
                                                // than an exception. Each attribute has its own try,
                                                // so one failure cannot stop the next.
                                                manifest.identity.Name = xmlManifest.GetAttribute("Name");
                                            }
                                            catch (Exception e1)
                                            {
                                                MainWindow.DumpToEventlog(10, ("AppXManifest:Identity.Name ERR=" + e1.Message));
                                            }
                                            try
                                            {
                                                manifest.identity.Publisher = xmlManifest.GetAttribute("Publisher");
                                            }
                                            catch (Exception e2)
                                            {
                                                MainWindow.DumpToEventlog(10, ("AppXManifest:Identity.Publisher ERR=" + e2.Message));
                                            }
                                            try
                                            {
                                                manifest.identity.Version = xmlManifest.GetAttribute("Version");
                                            }
                                            catch (Exception e3)
                                            {
                                                MainWindow.DumpToEventlog(10, ("AppXManifest:Identity.Version ERR=" + e3.Message));
                                            }

                                            // manifest 1.5
                                            try
                                            {
                                                // GetAttribute with a qualified name matches the
                                                // prefix literally. It finds appv:PackageId only
                                                // when the document uses the appv prefix; under any
                                                // other prefix the result is null.
                                                manifest.identity.PackageId = xmlManifest.GetAttribute("appv:PackageId");
                                            }
                                            catch (Exception e4)
                                            {
                                                MainWindow.DumpToEventlog(10, ("AppXManifest:Identity.PackageId ERR=" + e4.Message));
                                            }
                                            try
                                            {
                                                // Looked up the same way as PackageId. Both stay
                                                // null for a manifest that has only the unprefixed
                                                // Name, Publisher and Version attributes.
                                                manifest.identity.VersionId = xmlManifest.GetAttribute("appv:VersionId");
                                            }
                                            catch (Exception e5)
                                            {
                                                MainWindow.DumpToEventlog(10, ("AppXManifest:Identiry.VersionId ERR=" + e5.Message));
                                            }
                                        }
                                        // Identity is not consumed, so any child elements it has
                                        // reach this switch on later reads and are logged by
                                        // default as unknown.
                                        break;
                                    // Properties holds the display name, publisher display name,
                                    // description, logo and package description texts.
                                    case "PROPERTIES":
                                        // 1.0
                                        try
                                        {
                                            // ReadSubtree returns a reader over Properties and its
                                            // descendants that shares this reader's position. Its
                                            // first Read lands on Properties itself, which is why
                                            // each section parser has a case for its own wrapper
                                            // name. When ParseProperties returns, this loop
                                            // continues after the end of Properties.
                                            this.ParseProperties(xmlManifest.ReadSubtree());
                                        }
                                        catch (Exception e2)
                                        {
                                            // ParseProperties guards each field itself, so what
                                            // arrives here is mostly a reader failure inside the
                                            // section. The walk then goes on from wherever the
                                            // shared reader stopped.
                                            MainWindow.DumpToEventlog(10, ("AppXManifest:Properties ERR=" + e2.Message));
                                        }
                                        break;
                                    // Resources holds Resource elements whose Language attribute
                                    // ParseResources keeps.
                                    case "RESOURCES":
                                        //1.0
                                        try
                                        {
                                            // ParseResources reads only attributes, so a failure
                                            // caught here is a reader error within the section.
                                            this.ParseResources(xmlManifest.ReadSubtree());
                                        }
                                        catch (Exception e2)
                                        {
                                            MainWindow.DumpToEventlog(10, ("AppXManifest:Resources ERR=" + e2.Message));
                                        }
                                        break;
                                    // Prerequisites carries the OS version bounds and the target
                                    // OS list, which ParsePrerequisites turns into strings and
                                    // flags on manifest.prerequisites.
                                    case "PREREQUISITES":
                                        // 1.0
                                        try
                                        {
                                            // Logged and skipped; prerequisite fields set before
                                            // the failure remain in place.
                                            this.ParsePrerequisites(xmlManifest.ReadSubtree());
                                        }
                                        catch (Exception e2)
                                        {
                                            MainWindow.DumpToEventlog(10, ("AppXManifest:Prerequisites ERR=" + e2.Message));
                                        }
                                        break;
                                    // Both spellings share one handler. Each Application child
                                    // becomes one entry in manifest.Applications, appended in
                                    // document order.
                                    case "APPV:APPLICATIONS":
                                    case "APPLICATIONS":
                                        //1.4
                                        try
                                        {
                                            // A failure here keeps whatever applications were
                                            // appended before it.
                                            ParseApplications(xmlManifest.ReadSubtree());
                                        }
                                        catch (Exception e2)
                                        {
                                            MainWindow.DumpToEventlog(10, "AppXManifest:Applications ERR=" + e2.Message);
                                        }
                                        // ignore it, if we can't find the apps, it won't work
                                        break;
                                    // Extensions is the container for every Extension element.
                                    // ParseExtensions routes each one by its Category attribute to
                                    // a dedicated parser.
                                    case "EXTENSIONS":
                                    case "APPV:EXTENSIONS": //1.5
                                        //1.4
                                        try
                                        {
                                            // A failure that escapes ParseExtensions is logged
                                            // here; entries appended to the extension lists before
                                            // it stay where they are.
                                            ParseExtensions(xmlManifest.ReadSubtree());
                                        }
                                        catch (Exception e2)
                                        {
                                            MainWindow.DumpToEventlog(10, "AppXManifest:Extensions ERR=" + e2.Message);
                                        }
                                        break;
                                    // Unlike the other sections, this one is kept as raw markup
                                    // rather than turned into objects.
                                    case "EXTENSIONSCONFIGURATION":
                                    case "APPV:EXTENSIONSCONFIGURATION":
                                        // ReadInnerXml returns the element's inner markup as one
                                        // string and moves the reader past its end tag. The
                                        // children are therefore kept verbatim in unknownInternal
                                        // and never reach this switch. There is no local try, so a
                                        // failure here goes to the outer catch and ends the whole
                                        // walk.
                                        manifest.extensionsconfiguration.unknownInternal = xmlManifest.ReadInnerXml();
                                        break;
                                    // The bare and the prefixed form go to the same method, which
                                    // also accepts its child names with or without the prefix.
                                    case "ASSETINTELLIGENCEPROPERTIES":  //1.0
                                    case "APPV:ASSETINTELLIGENCEPROPERTIES": //1.5
                                        try
                                        {
                                            // ParseAssetIntelligenceProperties replaces
                                            // manifest.AssetIntelligence each time it runs. If the
                                            // document held two such sections, only the values of
                                            // the later one survive.
                                            this.ParseAssetIntelligenceProperties(xmlManifest.ReadSubtree());
                                        }
                                        catch (Exception e6)
                                        {
                                            MainWindow.DumpToEventlog(10, ("AppXManifest:AssetIntelligence ERR=" + e6.Message));
                                        }
                                        break;
                                    // Anything not listed ends here, but it is not consumed. Read
                                    // still descends into its children, so an unknown element and
                                    // each of its descendant elements are logged one by one.
                                    default:
                                        MainWindow.DumpToEventlog(11, "AppXManifest: Unknown element=" + xmlManifest.Name);
                                        break;
                                }
                                break;
                            // Non-element nodes need no action at this level.
                            case System.Xml.XmlNodeType.Attribute:
                            case System.Xml.XmlNodeType.Text:
                            case System.Xml.XmlNodeType.CDATA:
                            case System.Xml.XmlNodeType.EntityReference:
                            case System.Xml.XmlNodeType.Entity:
                            case System.Xml.XmlNodeType.ProcessingInstruction:
                            case System.Xml.XmlNodeType.EndElement:
                            case System.Xml.XmlNodeType.XmlDeclaration:
                                break;
                            default:
                                break;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Only the exception message is logged, and the constructor returns normally with
                // manifest as far as it got.
                MainWindow.DumpToEventlog(1, "AppXManifest ERR=" + e.Message);
            }
        }

        //application extensions
        private void ParseExtensions(XmlReader xR)
        {
            // Walks the Extensions subtree and dispatches each Extension element on its Category
            // attribute, compared upper-cased, so "AppV.Shortcut" and "APPV.SHORTCUT" both match.
            // Each recognized category hands the Extension's own subtree to a parser that appends
            // to a list on manifest.extensions, and sets the matching Has flag. The whole body
            // sits in one try, so an exception not caught per category ends the remaining
            // extensions of this section.
            try
            {
                // Each Extension passed to a category parser is consumed through ReadSubtree. Only
                // Extensions, Extension and the children of unmatched extensions come back to this
                // loop.
                while (xR.Read())
                {
                    XmlNodeType nType = xR.NodeType;
                    switch (nType)
                    {
                        case System.Xml.XmlNodeType.Element:
                            // name is reused a few lines below for the upper-cased category, so
                            // from that point on it no longer holds the element name.
                            String name = xR.Name.ToUpper();
                            switch (name)
                            {
                                // The first Read of the sub-reader lands on the Extensions wrapper
                                // itself, in either spelling.
                                case "EXTENSIONS": break;
                                case "APPV:EXTENSIONS": break;
                                case "EXTENSION":
                                case "APPV:EXTENSION":
                                    if (xR.HasAttributes)
                                    {
                                        // A missing Category returns null, and the ToUpper on the
                                        // next line then throws. That is caught only by the outer
                                        // catch, which logs it and stops reading this Extensions
                                        // section, so later Extension elements in it are not
                                        // dispatched.
                                        String category = xR.GetAttribute("Category");
                                        name = category.ToUpper();
                                        switch (name)
                                        {
                                            // Worked example: Category="AppV.AppPath" upper-cases
                                            // to "APPV.APPPATH" and lands here.
                                            case "APPV.APPPATH":
                                                try
                                                {
                                                    // HasAppPaths is set before parsing, whereas every
                                                    // other category sets its flag after its parser
                                                    // returns. A failing AppPath parse therefore still
                                                    // leaves HasAppPaths true, while a failing Shortcut
                                                    // parse leaves HasShortcuts as it was.
                                                    manifest.extensions.HasAppPaths = true;
                                                    // The sub-reader starts on the Extension element, so
                                                    // ParseAnAppPath sees the Extension wrapper first
                                                    // and then its AppPath children.
                                                    ParseAnAppPath(xR.ReadSubtree());
                                                }
                                                catch (Exception e1)
                                                {
                                                    // Per-category failures are logged, and the loop
                                                    // goes on with the next Extension.
                                                    MainWindow.DumpToEventlog(11, ("AppXManifest:Extensions ERR=" + e1.Message));
                                                }

                                                break;
                                            case "APPV.SHORTCUT":
                                                try
                                                {
                                                    // ParseAShortcut appends one Shortcut for this
                                                    // Extension even when none of its child elements
                                                    // were readable. HasShortcuts is set only after that
                                                    // append, so when it is true at least one Shortcut
                                                    // entry exists.
                                                    ParseAShortcut(xR.ReadSubtree());
                                                    manifest.extensions.HasShortcuts = true;

                                                }
                                                catch (Exception e1)
                                                {
                                                    MainWindow.DumpToEventlog(11, ("AppXManifest:Extensions ERR=" + e1.Message));
                                                }
                                                break;
                                            case "APPV.FILETYPEASSOCIATION": 
                                                try
                                                {
                                                    // One FileTypeAssociation entry per Extension. Its
                                                    // FileExtension and ProgId parts are filled by
                                                    // helpers that write into the same object.
                                                    ParseAnFileTypeAssociation(xR.ReadSubtree());
                                                    manifest.extensions.HasFileTypeAssociations = true;

                                                }
                                                catch (Exception e1)
                                                {
                                                    MainWindow.DumpToEventlog(11, ("AppXManifest:Extensions ERR=" + e1.Message));
                                                }
                                                break;
                                            case "APPV.COM":
                                                try
                                                {
                                                    // One ComObject entry per Extension, holding the x86
                                                    // and x64 registrations and the ProgId, type library
                                                    // and AppId lists found inside it.
                                                    ParseAComObject(xR.ReadSubtree());
                                                    manifest.extensions.HasComObjects = true;

                                                }
                                                catch (Exception e1)
                                                {
                                                    MainWindow.DumpToEventlog(11, ("AppXManifest:Extensions ERR=" + e1.Message));
                                                }
                                                break;
                                            case "APPV.URLPROTOCOL":
                                                 try
                                                {
                                                    // One UrlProtocol entry per Extension, with the
                                                    // protocol name and its application-level details.
                                                    ParseAnUrlProtocol(xR.ReadSubtree());
                                                    manifest.extensions.HasUrlProtocols = true;

                                                }
                                                catch (Exception e1)
                                                {
                                                    MainWindow.DumpToEventlog(11, ("AppXManifest:Extensions ERR=" + e1.Message));
                                                }
                                                break;
                                            //20.x
                                            case "APPV.APPLICATIONCAPABILITIES":
                                                 try
                                                {
                                                    // One ApplicationCapabilities entry per Extension.
                                                    // Its capability group carries the file, MIME and
                                                    // URL association lists.
                                                    ParseAnApplicationCapabilities(xR.ReadSubtree());
                                                    manifest.extensions.HasApplicationCapabilities = true;

                                                }
                                                catch (Exception e1)
                                                {
                                                    MainWindow.DumpToEventlog(11, ("AppXManifest:Extensions ERR=" + e1.Message));
                                                }
                                                break;
                                            case "APPV.SOFTWARECLIENT":
                                                 try
                                                {
                                                    // One SoftwareClient entry per Extension, with Email
                                                    // and Browser parts filled when present.
                                                    ParseASoftwareClient(xR.ReadSubtree());
                                                    manifest.extensions.HasSoftwareClients = true;

                                                }
                                                catch (Exception e1)
                                                {
                                                    MainWindow.DumpToEventlog(11, ("AppXManifest:Extensions ERR=" + e1.Message));
                                                }
                                                break;
                                            //14.0
                                            case "APPV.FONTS":
                                                try
                                                {
                                                    // Fonts differs from the categories above: one
                                                    // Extension may list several Font elements, and each
                                                    // becomes its own entry in FontList.
                                                    ParseFonts(xR.ReadSubtree());
                                                    manifest.extensions.HasFonts = true;
                                                }
                                                catch (Exception e1)
                                                {
                                                    MainWindow.DumpToEventlog(11, ("AppXManifest:Extensions ERR=" + e1.Message));
                                                }
                                                break;
                                            //17.0
                                            case "APPV.SERVICE":
                                                try
                                                {
                                                    // Likewise, one Extension may carry several Service
                                                    // elements, each appended to ServiceList with its
                                                    // dependent services attached.
                                                    ParseServices(xR.ReadSubtree());
                                                    manifest.extensions.HasServices = true;
                                                }
                                                catch (Exception e)
                                                {
                                                    MainWindow.DumpToEventlog(11, "AppXManifest:Extensions ERR=" + e.Message);
                                                }
                                                break;
                                            //17.0
                                            case "APPV.OBJECTS":
                                                try
                                                {
                                                    // Only NotIsolate objects that have a Name are kept,
                                                    // so HasObjects can be true while ObjectList gained
                                                    // nothing from this Extension.
                                                    ParseObjects(xR.ReadSubtree());
                                                    manifest.extensions.HasObjects = true;

                                                }
                                                catch (Exception e1)
                                                {
                                                    MainWindow.DumpToEventlog(11, ("AppXManifest:Extensions ERR=" + e1.Message));
                                                }
                                                break;
                                            //17.0
                                            case "APPV.ENVIRONMENTVARIABLES":
                                                try
                                                {
                                                    // Only variables that follow an Include element are
                                                    // recorded, so HasEnvironmentVariables can be true
                                                    // with no entries added.
                                                    ParseEnvironmentVariables(xR.ReadSubtree());
                                                    manifest.extensions.HasEnvironmentVariables = true;

                                                }
                                                catch (Exception e1)
                                                {
                                                    MainWindow.DumpToEventlog(11, ("AppXManifest:Extensions ERR=" + e1.Message));
                                                }
                                                break;
                                            default:
                                                // An unknown category is logged with the attribute's
                                                // spelling as written. Its children are then walked
                                                // by this loop and dropped by the silent default
                                                // below.
                                                MainWindow.DumpToEventlog(11, ("AppXManifest:Extensions Unknown attribute=" + category));
                                                break;
                                        }


                                    }
                                    break;
                                // Elements other than Extensions and Extension are ignored here
                                // without logging, unlike in the other parsers. The contents of an
                                // unknown category therefore produce only the single message
                                // above.
                                default:
                                    break;
                            }


                            break;
                        case System.Xml.XmlNodeType.Attribute:

                            break;
                    }
                }
            }
            catch (Exception e1)
            {
                // Reached for failures outside the per-category try blocks, such as a null
                // Category or a reader error; the rest of the section is skipped.
                MainWindow.DumpToEventlog(10, ("AppXManifest:EXTENSION ERR=" + e1.Message));
            }
        }

        /// <summary>
        /// Copies the text of the Properties children into manifest.properties. There is no outer
        /// try: a reader exception propagates to the constructor's catch around the call, which
        /// logs it. A failure reading one field is logged here, and the loop carries on with the
        /// next element. A repeated child overwrites the earlier value, so the last one wins.
        /// </summary>
        private void ParseProperties(XmlReader xP)
        {
            while (xP.Read())
            {
                switch (xP.NodeType)
                {
                    case System.Xml.XmlNodeType.Element:
                        switch (xP.Name.ToUpper())
                        {
                            // manifest 1.0
                            case "PROPERTIES":
                                // First Read of the sub-reader, landing on Properties itself.
                                break;
                            case "DISPLAYNAME":
                                try
                                {
                                    // ReadElementContentAsString returns the text content of a
                                    // text-only element, or "" for an empty one. It throws if the
                                    // element holds child elements, and in that case DisplayName
                                    // keeps its previous value.
                                    manifest.properties.DisplayName = xP.ReadElementContentAsString();
                                }
                                catch (Exception e2)
                                {
                                    MainWindow.DumpToEventlog(10, ("AppXManifest:Properties.DisplayName ERR=" + e2.Message));
                                }
                                break;
                            case "PUBLISHERDISPLAYNAME":
                                try
                                {
                                    manifest.properties.PublisherDisplayName = xP.ReadElementContentAsString();
                                }
                                catch (Exception e3)
                                {
                                    MainWindow.DumpToEventlog(10, ("AppXManifest:Properties.PublisherDisplayName ERR=" + e3.Message));
                                }
                                break;
                            case "DESCRIPTION":
                                try
                                {
                                    manifest.properties.Description = xP.ReadElementContentAsString();
                                }
                                catch (Exception e4)
                                {
                                    MainWindow.DumpToEventlog(10, "AppXManifest:Properties.Description ERR=" + e4.Message);
                                }
                                break;
                            case "LOGO":
                                try
                                {
                                    // Logo is stored as the raw text; nothing here checks or
                                    // resolves it.
                                    manifest.properties.Logo = xP.ReadElementContentAsString();
                                }
                                catch (Exception e5)
                                {
                                    MainWindow.DumpToEventlog(10, ("AppXManifest:Properties.Logo ERR=" + e5.Message));
                                }
                                break;
                            // manifest 1.5
                            case "APPVPACKAGEDESCRIPTION":
                            // The unprefixed and the prefixed spelling both fill the same field.
                            case "APPV:APPVPACKAGEDESCRIPTION":
                                try
                                {
                                    manifest.properties.AppVPackageDescription = xP.ReadElementContentAsString();
                                }
                                catch (Exception e6)
                                {
                                    MainWindow.DumpToEventlog(10, ("AppXManifest:Properties.PackageDescription ERR=" + e6.Message));
                                }
                                break;
                            default:
                                // Unknown children are logged but not consumed, so any elements
                                // nested under them are logged too.
                                MainWindow.DumpToEventlog(11, "AppXManifest:Properties Unknown element=" + xP.Name);
                                break;
                        }
                        break;
                    case System.Xml.XmlNodeType.Attribute:
                        break;
                }
            }
        }

        // new for appv40
        private void ParseResources(XmlReader xR)
        {
            // Reads the Language attribute of each Resource element into the single field
            // manifest.resources.Language. With several Resource elements only the last one's
            // language is kept. A Resource that has other attributes but no Language sets the
            // field to null.
            while (xR.Read())
            {
                System.Xml.XmlNodeType nType = xR.NodeType;
                switch (nType)
                {
                    case System.Xml.XmlNodeType.Element:
                        String name = xR.Name.ToUpper();
                        switch (name)
                        {
                            case "RESOURCES":
                                break;
                            case "RESOURCE":
                                // A Resource with no attributes at all is skipped and leaves the
                                // earlier value alone.
                                if (xR.HasAttributes)
                                {
                                    try
                                    {
                                        manifest.resources.Language = xR.GetAttribute("Language"); ;
                                    }
                                    catch (Exception e1)
                                    {
                                        MainWindow.DumpToEventlog(10, "AppXManifest:Resources.Language ERR=" + e1.Message);
                                    }
                
                                }
                                break;
                            default:
                                // Only Resources and Resource are expected here; anything else is
                                // logged.
                                MainWindow.DumpToEventlog(11, "AppXManifest:Resources Unknown element=" + xR.Name);
                                break;
                        }
                        break;
                    case System.Xml.XmlNodeType.Attribute:
                        break;
                }
            }
        }

        // new for appv40
        private void ParsePrerequisites(XmlReader xP)
        {
            // Fills manifest.prerequisites from the Prerequisites section: the two OS version
            // bounds as raw strings and, through ParseOses, the target OS flags and the sequencing
            // architecture. Like ParseProperties, it leaves reader errors to the constructor's
            // catch.
            while (xP.Read())
            {
                switch (xP.NodeType)
                {
                    case System.Xml.XmlNodeType.Element:
                        switch (xP.Name.ToUpper())
                        {
                            case "PREREQUISITES":
                                break;
                            case "OSMINVERSION":
                                try
                                {
                                    // Kept as text exactly as written; no version comparison
                                    // happens in this class.
                                    manifest.prerequisites.OsMinVersion = xP.ReadElementContentAsString();
                                }
                                catch (Exception e2)
                                {
                                    MainWindow.DumpToEventlog(10, ("AppXManifest:Prerequisites.OsMinVersion ERR=" + e2.Message));
                                }
                                break;
                            case "OSMAXVERSIONTESTED":
                                try
                                {
                                    manifest.prerequisites.OsMaxVersionTested = xP.ReadElementContentAsString();
                                }
                                catch (Exception e2)
                                {
                                    MainWindow.DumpToEventlog(10, ("AppXManifest:Prerequisites.OsMaxVersionTested ERR=" + e2.Message));
                                }
                                break;
                            case "TARGETOSES":
                            // Both spellings lead to the same OS parsing.
                            case "APPV:TARGETOSES":
                                try
                                {
                                    // assume all OSes will work, until we see elements of this element
                                    try
                                    {
                                        // ParseThisOS clears this flag on the first recognized
                                        // TargetOS, so it goes true here and then false as soon as
                                        // a known OS string is seen. Worked example: an empty
                                        // TargetOSes leaves it true; one child
                                        // "WindowsClient_6.1_x64" leaves it false with
                                        // targetsX64.Windows7 set.
                                        manifest.prerequisites.AllOsAreOK = true;
                                        ParseOses(xP.ReadSubtree());
                                    }
                                    catch
                                    {
                                        // The bare catch takes every exception from ParseOses and
                                        // logs nothing. Because it sets the flag back to true, a
                                        // failure after some TargetOS entries were recorded leaves
                                        // AllOsAreOK true while targetOsList still holds those
                                        // entries.
                                        manifest.prerequisites.AllOsAreOK = true;  //14.6 changed from false
                                    }
                                }
                                catch (Exception e2)
                                {
                                    MainWindow.DumpToEventlog(10, ("AppXManifest:Prerequisites.TargetOses ERR=" + e2.Message));
                                };
                                break;
                            default:
                                // Unknown elements are logged; their nested elements follow and
                                // are logged too.
                                MainWindow.DumpToEventlog(11, ("AppXManifest:Prerequisites Unknown element=" + xP.Name));
                                break;
                        }
                        break;
                    case System.Xml.XmlNodeType.Attribute:
                        break;
                }
            }
        }
        //14.4
        private void ParseOses(XmlReader xP)
        {
            // Walks a TargetOSes subtree. It reads the sequencing station architecture from the
            // TargetOSes element and passes each TargetOS string to ParseThisOS, which records it
            // in manifest.prerequisites. Nothing outside the per-TargetOS try is guarded here, so
            // such failures go back to the bare catch in ParsePrerequisites.
            while (xP.Read())
            {
                System.Xml.XmlNodeType nType = xP.NodeType;
                switch (nType)
                {
                    case System.Xml.XmlNodeType.Attribute:
                        String a = xP.GetAttribute("SequencingStationProcessorArchitecture");
                        if (a.ToUpper().Equals("X64"))
                        { manifest.prerequisites.SequencedOnX64 = true; }
                        else if (a.ToUpper().Equals("X86"))
                        { manifest.prerequisites.SequencedOnX64 = false; }                        
                        break;
                    // Text that sits directly in TargetOSes, outside any TargetOS element, is also
                    // treated as an OS string. Text inside a TargetOS is consumed by the read
                    // further down and does not come through here.
                    case System.Xml.XmlNodeType.Text:
                        // ReadContentAsString joins adjacent text nodes into one string and moves
                        // past them.
                        String cData = xP.ReadContentAsString();
                        ParseThisOS(cData);

                        break;
                    case System.Xml.XmlNodeType.Element:
                        String name = xP.Name.ToUpper();
                        switch (name)
                        {
                            case "TARGETOSES":
                            // The first Read lands here, on the wrapper itself, so the
                            // architecture attribute is read once per TargetOSes.
                            case "APPV:TARGETOSES":
                                // Read() never stops on an attribute: the sequencing station's architecture is read on its element
                                String arch = xP.GetAttribute("SequencingStationProcessorArchitecture");
                                // Compared upper-cased, so "x64" and "X64" both set true and "x86"
                                // sets false. A missing attribute or any other value leaves
                                // SequencedOnX64 as it was.
                                if (arch != null && arch.ToUpper().Equals("X64"))
                                { manifest.prerequisites.SequencedOnX64 = true; }
                                else if (arch != null && arch.ToUpper().Equals("X86"))
                                { manifest.prerequisites.SequencedOnX64 = false; }
                                break;
                            case "TARGETOS":
                            case "APPV:TARGETOS":
								try {
								// A TargetOS that contains child elements makes this throw; the
								// failure is logged and the next sibling is still processed.
								String val = xP.ReadElementContentAsString();
								ParseThisOS(val);
								} catch(Exception e2) {
									MainWindow.DumpToEventlog(10, ("AppXManifest:Prerequisites.TargetOS ERR=" + e2.Message));
								}
                                break;
                            default:
                                MainWindow.DumpToEventlog(11, ("AppXManifest:Prerequisites.TargetOses Unknown element=" + xP.Name));
                                break;
                        }
                        break;                   
                }
            }
        }
        /// <summary>
        /// Maps one target OS string to a flag in targetOsList. The value is upper-cased and
        /// matched against ten fixed strings. A match sets AllOsAreOK false and one flag in either
        /// targetsX86 or targetsX64. Worked example: "WindowsServer_6.2_x64" becomes
        /// "WINDOWSSERVER_6.2_X64" and sets targetsX64.Server2012. Flags only ever go to true here,
        /// so a repeated entry sets the same flag again and changes nothing else.
        /// </summary>
        private void ParseThisOS(String val)
        {
            // Created on the first call even when the value turns out to be unknown. A non-null
            // targetOsList therefore does not by itself mean that any OS was recognized.
            if (manifest.prerequisites.targetOsList == null)
                manifest.prerequisites.targetOsList = new TargetOsList();
            // No trimming is done, so a value with surrounding spaces or line breaks matches no
            // case and is logged as unknown.
            switch (val.ToUpper())
            {
                case "WINDOWSSERVER_6.0_X86":
                    manifest.prerequisites.AllOsAreOK = false;
                    manifest.prerequisites.targetOsList.targetsX86.Server2008 = true;
                    break;
                case "WINDOWSCLIENT_6.0_X86":
                    manifest.prerequisites.AllOsAreOK = false;
                    manifest.prerequisites.targetOsList.targetsX86.Vista = true;
                    break;
                case "WINDOWSCLIENT_6.1_X86":
                    manifest.prerequisites.AllOsAreOK = false;
                    manifest.prerequisites.targetOsList.targetsX86.Windows7 = true;
                    break;
                case "WINDOWSCLIENT_6.2_X86":
                    manifest.prerequisites.AllOsAreOK = false;
                    manifest.prerequisites.targetOsList.targetsX86.Windows8 = true;
                    break;
                case "WINDOWSSERVER_6.0_X64":
                    manifest.prerequisites.AllOsAreOK = false;
                    manifest.prerequisites.targetOsList.targetsX64.Server2008 = true;
                    break;
                case "WINDOWSCLIENT_6.0_X64":
                    manifest.prerequisites.AllOsAreOK = false;
                    manifest.prerequisites.targetOsList.targetsX64.Vista = true;
                    break;
                case "WINDOWSSERVER_6.1_X64":
                    manifest.prerequisites.AllOsAreOK = false;
                    manifest.prerequisites.targetOsList.targetsX64.Server2008R2 = true;
                    break;
                case "WINDOWSCLIENT_6.1_X64":
                    manifest.prerequisites.AllOsAreOK = false;
                    manifest.prerequisites.targetOsList.targetsX64.Windows7 = true;
                    break;
                case "WINDOWSSERVER_6.2_X64":
                    manifest.prerequisites.AllOsAreOK = false;
                    manifest.prerequisites.targetOsList.targetsX64.Server2012 = true;
                    break;
                case "WINDOWSCLIENT_6.2_X64":
                    manifest.prerequisites.AllOsAreOK = false;
                    manifest.prerequisites.targetOsList.targetsX64.Windows8 = true;
                    break;
                // An unknown value is only logged; AllOsAreOK and the flags are left unchanged. A
                // list made entirely of unknown strings therefore still counts as all OSes
                // allowed, unless something else cleared the flag.
                default:
                    MainWindow.DumpToEventlog(11, "AppXManifest:Prerequisites Unknown OS=" + val);
                    break;
            }
        }
        /// <summary>
        /// Copies each child's text into a fresh AssetIntelligenceProperties; every child is
        /// accepted with either the bare or the appv-prefixed name. Each read has an empty catch,
        /// so an unreadable value is dropped silently and its field keeps its default. Unlike most
        /// other parsers in this class, nothing is logged in that case.
        /// </summary>
        private void ParseAssetIntelligenceProperties(XmlReader xA)
        {
            // Assigned before the loop, so manifest.AssetIntelligence is non-null once this
            // section is seen, even when no child is readable. A second section replaces the first
            // object entirely.
            manifest.AssetIntelligence = new AssetIntelligenceProperties();
            while (xA.Read())
            {
                switch (xA.NodeType)
                {
                    case System.Xml.XmlNodeType.Element:
                        switch (xA.Name.ToUpper())
                        {
                            // The sub-reader's first Read lands on this wrapper, in either
                            // spelling, and it carries no data of its own.
                            case "ASSETINTELLIGENCEPROPERTIES":  //1.0
                                break;
                            case "APPV:ASSETINTELLIGENCEPROPERTIES": //1.5
                                break;
                            case "SOFTWARECODE":
                            case "APPV:SOFTWARECODE":
                                try
                                {
                                    manifest.AssetIntelligence.SoftwareCode = xA.ReadElementContentAsString();
                                }
                                catch { };
                                break;
                            case "PRODUCTNAME":
                            case "APPV:PRODUCTNAME":
                                try
                                {
                                    manifest.AssetIntelligence.ProductName = xA.ReadElementContentAsString();
                                }
                                catch { };
                                break;
                            case "PRODUCTVERSION":
                            case "APPV:PRODUCTVERSION":
                                try
                                {
                                    manifest.AssetIntelligence.ProductVersion = xA.ReadElementContentAsString();
                                }
                                catch { };
                                break;
                            case "PUBLISHER":
                            case "APPV:PUBLISHER":
                                try
                                {
                                    manifest.AssetIntelligence.Publisher = xA.ReadElementContentAsString();
                                }
                                catch { };
                                break;
                            case "PRODUCTID":
                            case "APPV:PRODUCTID":
                                try
                                {
                                    manifest.AssetIntelligence.ProductID = xA.ReadElementContentAsString();
                                }
                                catch { };
                                break;
                            case "LANGUAGE":
                            case "APPV:LANGUAGE":
                                try
                                {
                                    manifest.AssetIntelligence.Language = xA.ReadElementContentAsString();
                                }
                                catch { };
                                break;
                            case "CHANNELCODE":
                            case "APPV:CHANNELCODE":
                                try
                                {
                                    manifest.AssetIntelligence.ChannelCode = xA.ReadElementContentAsString();
                                }
                                catch { };
                                break;
                            case "INSTALLDATE":
                            case "APPV:INSTALLDATE":
                                try
                                {
                                    // Stored as the raw text; no date parsing happens, so whatever
                                    // format the document uses is kept as is.
                                    manifest.AssetIntelligence.InstallDate = xA.ReadElementContentAsString();
                                }
                                catch { };
                                break;
                            case "REGISTEREDUSER":
                            case "APPV:REGISTEREDUSER":
                                try
                                {
                                    manifest.AssetIntelligence.RegisteredUser = xA.ReadElementContentAsString();
                                }
                                catch { };
                                break;
                            case "INSTALLEDLOCATION":
                            case "APPV:INSTALLEDLOCATION":
                                try
                                {
                                    manifest.AssetIntelligence.InstalledLocation = xA.ReadElementContentAsString();
                                }
                                catch { };
                                break;
                            case "CM_DSLID":
                            case "APPV:CM_DSLID":
                                try
                                {
                                    manifest.AssetIntelligence.CM_DSLID = xA.ReadElementContentAsString();
                                }
                                catch { };
                                break;
                            case "VERSIONMAJOR":
                            case "APPV:VERSIONMAJOR":
                                try
                                {
                                    // VersionMajor and VersionMinor stay strings; no numeric check
                                    // is made.
                                    manifest.AssetIntelligence.VersionMajor = xA.ReadElementContentAsString();
                                }
                                catch { };
                                break;
                            case "VERSIONMINOR":
                            case "APPV:VERSIONMINOR":
                                try
                                {
                                    manifest.AssetIntelligence.VersionMinor = xA.ReadElementContentAsString();
                                }
                                catch { };
                                break;
                            case "SERVICEPACK":
                            case "APPV:SERVICEPACK":
                                try
                                {
                                    manifest.AssetIntelligence.ServicePack = xA.ReadElementContentAsString();
                                }
                                catch { };
                                break;
                            case "UPGRADECODE":
                            case "APPV:UPGRADECODE":
                                try
                                {
                                    manifest.AssetIntelligence.UpgradeCode = xA.ReadElementContentAsString();
                                }
                                catch { };
                                break;
                            case "OSCOMPONENT":
                            case "APPV:OSCOMPONENT":
                                try
                                {
                                    manifest.AssetIntelligence.OsComponent = xA.ReadElementContentAsString();
                                }
                                catch { };
                                break;
                            default:
                                // Unknown children are logged and, since they are not consumed,
                                // their own children are logged as well.
                                MainWindow.DumpToEventlog(11, "AppXManifest:AssetIntelligenceProperties Unknown element=" + xA.Name);
                                break;
                        }
                        break;
                    case System.Xml.XmlNodeType.Attribute:
                        break;
                }
            }
        }

        //1.4
        private void ParseApplications(XmlReader xA)
        {
            // Walks an Applications section and appends one Application per Application child to
            // manifest.Applications, in document order. There is no try here: a reader failure
            // propagates to the constructor's catch around the call, and the applications appended
            // so far stay in place.
            while (xA.Read())
            {
                System.Xml.XmlNodeType nType = xA.NodeType;
                switch (nType)
                {
                    case System.Xml.XmlNodeType.Element:
                        String name = xA.Name.ToUpper();
                        switch (name)
                        {
                            case "APPV:APPLICATIONS":
                            case "APPLICATIONS":
                                break;
                            case "APPLICATION":
                                // ParseAnApplication reads the element's attributes and children
                                // through a sub-reader that consumes the whole element. Target and
                                // VisualElements therefore never reach this switch.
                                Application newApp = ParseAnApplication(xA.ReadSubtree());
                                if (newApp != null)
                                {
                                    manifest.Applications.Add(newApp);
                                }
                                break;
                            default:
                                // Logged but not consumed, so any children of an unknown element
                                // follow and are logged too.
                                MainWindow.DumpToEventlog(11, "AppXManifest:Applications Unknown element=" + xA.Name);
                                break;
                        }
                        break;
                    case System.Xml.XmlNodeType.Attribute:
                        break;
                }
            }
        }
        //1.4
        private Application ParseAnApplication(XmlReader xA)
        {
            // Builds one Application from an Application subtree. Id, Origin and TargetInPackage
            // come from attributes on the wrapper, Target from a child's text, and the visual name
            // and version from a nested VisualElements block. Fields whose source is absent or
            // unreadable keep the values Application was created with.
            Application application = new Application();
            while (xA.Read())
            {
                System.Xml.XmlNodeType nType = xA.NodeType;
                switch (nType)
                {
                    case System.Xml.XmlNodeType.Element:
                        String name = xA.Name.ToUpper();
                        switch (name)
                        {
                            case "APPLICATION":
                                // The attributes sit on the wrapper element, which is where the
                                // sub-reader's first Read lands.
                                if (xA.HasAttributes)
                                {
                                    try
                                    {
                                        // GetAttribute gives null for a missing Id. Because the
                                        // catch is empty, nothing here is ever logged.
                                        application.id = xA.GetAttribute("Id");
                                    }
                                    catch { };
                                    try
                                    {
                                        application.origin = xA.GetAttribute("Origin");

                                    }
                                    catch { };
                                    //manifest 1.5
                                    try
                                    {
                                        // name is reused for the attribute value. A missing
                                        // TargetInPackage yields null and ToUpper throws; the
                                        // empty catch absorbs it and targetinpackage keeps its
                                        // default. Worked example: "True" upper-cases to "TRUE"
                                        // and sets true; "yes" matches neither case and also
                                        // leaves the default.
                                        name = xA.GetAttribute("TargetInPackage").ToUpper();
                                        switch (name)
                                        {
                                            case "TRUE":
                                                application.targetinpackage = true; break;
                                            case "FALSE":
                                                // not sure what the default is, but it needs to be specified
                                                application.targetinpackage = false;
                                            break;
                                        }
                                    }
                                    catch { }
                                }
                                break;
                            case "TARGET":
                                try
                                {

                                    // Text of the Target element. An element with children makes
                                    // this throw, and the failure is logged.
                                    application.target = xA.ReadElementContentAsString();
                                }
                                catch (Exception e1)
                                {
                                    MainWindow.DumpToEventlog(10, ("AppXManifest:Application.target ERR=" + e1.Message));
                                }
                                break;
                            case "VISUALELEMENTS":
                                // The empty catch at the end of this block covers the whole
                                // VisualElements walk. A reader failure inside it ends that block
                                // silently, and the outer loop resumes from wherever the shared
                                // reader stopped.
                                try
                                {
                                    // A second sub-reader nested inside this one consumes
                                    // VisualElements, so the Name and Version below are read here
                                    // and never seen by the outer switch.
                                    XmlReader xV = xA.ReadSubtree();
                                    while (xV.Read())
                                    {
                                        nType = xV.NodeType;
                                        // Only element nodes are examined, and Name and Version
                                        // are the only children handled. Anything else under
                                        // VisualElements is skipped without a log entry, because
                                        // this inner switch has no default.
                                        if (nType == System.Xml.XmlNodeType.Element)
                                        {
                                            name = xV.Name.ToUpper();
                                            switch (name)
                                            {
                                                case "VISUALELEMENTS": break;
                                                case "NAME":
                                                    try
                                                    {
                                                        application.visualelements.name = xV.ReadElementContentAsString();
                                                    }
                                                    catch (Exception e1)
                                                    {
                                                        MainWindow.DumpToEventlog(10, ("AppXManifest:Application.visualelements.name ERR=" + e1.Message));
                                                    }
                                                    break;
                                                case "VERSION":
                                                    try
                                                    {
                                                        application.visualelements.version = xV.ReadElementContentAsString();
                                                    }
                                                    catch (Exception e1)
                                                    {
                                                        MainWindow.DumpToEventlog(10, ("AppXManifest:Application.visualelements.version ERR=" + e1.Message));
                                                    }
                                                    break;
                                            }
                                        }
                                    }
                                }
                                catch { };
                                break;
                            default:
                                // Logged but not consumed, so an unknown child's descendants reach
                                // this switch and are logged in turn.
                                MainWindow.DumpToEventlog(11, "AppXManifest:Application Unknown element=" + xA.Name);
                                break;
                        }
                        break;
                    case System.Xml.XmlNodeType.Attribute:
                        break;
                }
            }
            return application;
        }

        //1.5
        private void ParseFonts(XmlReader xF)
        {
            // Walks a Fonts extension and appends one Font per Font element to
            // manifest.extensions.FontList, with its Path attribute. Every Font element found is
            // added in document order, duplicates included; nothing checks the path.
            while (xF.Read())
            {
                System.Xml.XmlNodeType nType = xF.NodeType;
                switch (nType)
                {
                    case System.Xml.XmlNodeType.Element:
                        String name = xF.Name.ToUpper();
                        switch (name)
                        {
                            // The sub-reader starts on the Extension element, then passes through
                            // the Fonts container before it reaches each Font.
                            case "EXTENSION":
                            case "APPV:EXTENSION":
                            case "FONTS":
                            case "APPV:FONTS":
                                // normal nodes that we ignore
                                break;
                            case "FONT":
                            case "APPV:FONT":
                                // The empty catch after this block drops a Font silently, with no
                                // log entry, if anything inside it throws.
                                try
                                {
                                    Font font = new Font();
                                    // Path is an attribute, not child text. A Font without it is
                                    // still added, with a null path.
                                    font.path = xF.GetAttribute("Path");
                                    if (font != null)
                                    {
                                        manifest.extensions.FontList.Add(font);
                                    }
                                }
                                catch { }
                                break;

                            default:
                                MainWindow.DumpToEventlog(11, "AppXManifest:Extensions.Fonts Unknown element=" + xF.Name);
                                break;
                        }
                        break;
                    case System.Xml.XmlNodeType.Attribute:
                        break;
                }
            }
        }

        //1.5
        private void ParseServices(XmlReader xS)
        {
            // Walks a Service extension. Each Service element becomes a Service built from its
            // attributes and appended to manifest.extensions.ServiceList. Each DependentService is
            // attached to the Service appended most recently, so order matters: a DependentService
            // belongs to whichever Service precedes it in the document.
            while (xS.Read())
            {
                switch (xS.NodeType)
                {
                    case System.Xml.XmlNodeType.Element:
                        String name = xS.Name.ToUpper();
                        switch (name)
                        {
                            case "EXTENSION":
                            case "APPV:EXTENSION":
                            // DependentServices is only a container; its DependentService children
                            // are handled one by one below.
                            case "DEPENDENTSERVICES":
                            case "APPV:DEPENDENTSERVICES":
                                // normal nodes that we ignore
                                break;
                            case "SERVICE":
                            case "APPV:SERVICE":
                                Service service = null;
                                try
                                {
                                    // Every attribute is read independently with its own empty
                                    // catch. A missing attribute comes back as null, and nothing
                                    // is logged.
                                    if (xS.HasAttributes)
                                    {
                                        service = new Service();
                                        try
                                        {
                                            service.name = xS.GetAttribute("Name");
                                        }
                                        catch { };
                                        try
                                        {
                                            service.displayname = xS.GetAttribute("DisplayName");
                                        }
                                        catch { };
                                        try
                                        {
                                            service.description = xS.GetAttribute("Description");
                                        }
                                        catch { };
                                        try
                                        {
                                            service.imagepath = xS.GetAttribute("ImagePath");
                                        }
                                        catch { };
                                        try
                                        {
                                            service.starttype = xS.GetAttribute("StartType");
                                        }
                                        catch { };
                                        try
                                        {
                                            service.servicetype = xS.GetAttribute("ServiceType");
                                        }
                                        catch { };
                                        try
                                        {
                                            service.objectname = xS.GetAttribute("ObjectName");
                                        }
                                        catch { };
                                    }
                                }
                                catch { };
                                // Appended in document order; the DependentService case below
                                // relies on the newest Service being last in the list.
                                manifest.extensions.ServiceList.Add(service);
                                break;
                            case "DEPENDENTSERVICE":
                            case "APPV:DEPENDENTSERVICE":
                                if (xS.HasAttributes)
                                {
                                    DependentService ds = new DependentService();
                                    try
                                    {
                                        ds.name = xS.GetAttribute("Name");
                                        // Worked example: Service A, DependentService X, Service
                                        // B, DependentService Y gives X under A and Y under B. A
                                        // DependentService met before any Service makes the index
                                        // -1; the indexer then throws, and the empty catch drops
                                        // the entry without a log entry. Count() here is the LINQ
                                        // extension from System.Linq.
                                        manifest.extensions.ServiceList[manifest.extensions.ServiceList.Count() - 1].dependentServiceList.Add(ds);
                                    }
                                    catch { };
                                }
                                break;
                            default:
                                MainWindow.DumpToEventlog(11, "AppXManifest:Extensions.Service Unknown element=" + xS.Name);
                                break;
                        }
                        break;
                    case System.Xml.XmlNodeType.Attribute:
                        break;
                }
            }
        }

        //1.5
        private void ParseObjects(XmlReader xO)
        {
            // Walks an Objects extension and records every NotIsolate element that has a Name
            // attribute as an Object with notisolate set to true. The containers Extension,
            // Objects and Object are passed through, so their NotIsolate children are reached by
            // the same loop.
            while (xO.Read())
            {
                System.Xml.XmlNodeType nType = xO.NodeType;
                    switch (nType)
                    {
                        case System.Xml.XmlNodeType.Element:
                            String name = xO.Name.ToUpper();
                            switch (name)
                            {
                                case "EXTENSION":
                                case "APPV:EXTENSION":
                                case "OBJECTS":
                                case "APPV:OBJECTS":
                                case "OBJECT":
                                case "APPV:OBJECT":
                                    // normal nodes that we ignore
                                    break;
                                case "NOTISOLATE":
                                case "APPV:NOTISOLATE":
                                    try
                                    {
                                        AppVManifest.Object obj = new AppVManifest.Object();
                                        // Name is an attribute. When it is absent, GetAttribute
                                        // returns null and the object is discarded below. Any
                                        // exception in this block is dropped silently by the empty
                                        // catch.
                                        obj.name = xO.GetAttribute("Name");
                                        obj.notisolate = true;
                                        if (obj.name != null)
                                        {
                                            manifest.extensions.ObjectList.Add(obj);
                                        }
                                    }
                                    catch { };
                                    break;
                                default:
                                    MainWindow.DumpToEventlog(11, "AppXManifest:Extensions.Objects Unknown element=" + xO.Name);
                                    break;
                            }
                            break;
                        case System.Xml.XmlNodeType.Attribute:
                            break;
                    }
            }
        }

        //1.5
        private void ParseEnvironmentVariables(XmlReader xO)
        {
            // Records environment variables from an EnvironmentVariables extension into
            // manifest.extensions.EnvironmentVarIncludes. Only Variable elements are read, and
            // only once an Include element has been seen. This flag is local, so it starts false
            // for every Extension passed in. It stays true from the first Include to the end of
            // the call, so a Variable under any later sibling container is recorded as an include
            // too.
            bool include = false;
            while (xO.Read())
            {
                switch (xO.NodeType)
                {
                    case System.Xml.XmlNodeType.Element:
                        switch (xO.Name.ToUpper())
                        {
                            case "EXTENSION":
                            case "APPV:EXTENSION":
                            case "ENVIRONMENTVARIABLES":
                            case "APPV:ENVIRONMENTVARIABLES":
                                // normal nodes that we ignore
                                break;
                            case "INCLUDE":
                            case "APPV:INCLUDE":
                                // The Include element itself carries no data; it only switches on
                                // recording for the Variables that follow it in document order.
                                include = true;
                                break;
                            case "VARIABLE":
                            case "APPV:VARIABLE":
                                try
                                {
                                    // A Variable before any Include is skipped without a log
                                    // entry. Worked example: an Include holding Variable Name="A"
                                    // Value="1" yields one entry with name A, value 1 and
                                    // isInclude true.
                                    if (include)
                                    {
                                        EnvironmentVariableIncludeChange env = new EnvironmentVariableIncludeChange();
                                        env.isInclude = true;
                                        // Name and Value are attributes. A missing one is stored
                                        // as null; the variable is not skipped.
                                        env.name = xO.GetAttribute("Name");
                                        env.value = xO.GetAttribute("Value");
                                        manifest.extensions.EnvironmentVarIncludes.Add(env);
                                    }
                                }
                                catch { };
                                break;
                            default:
                                // Other containers are logged as unknown, but they do not change
                                // the include flag.
                                MainWindow.DumpToEventlog(11, "AppXManifest:Extensions.EnvironmentVariables Unknown element=" + xO.Name);
                                break;
                        }
                        break;
                    case System.Xml.XmlNodeType.Attribute:
                        break;
                }
            }
        }

        //1.5
        private void ParseAnAppPath(XmlReader xP)
        {
            // Walks an AppPath extension and hands each AppPath element to ParseAnAppPathDetail,
            // so one Extension with several AppPath elements yields several entries.
            while (xP.Read())
            {
                System.Xml.XmlNodeType nType = xP.NodeType;
                switch (nType)
                {
                    case System.Xml.XmlNodeType.Element:
                        String name = xP.Name.ToUpper();
                        switch (name)
                        {
                            case "APPV:EXTENSION":
                            case "EXTENSION":
                                break;
                            case "APPPATH":
                            case "APPV:APPPATH":
                                // The nested sub-reader consumes the AppPath element, so its Name,
                                // ApplicationPath and other children are read only by
                                // ParseAnAppPathDetail.
                                ParseAnAppPathDetail(xP.ReadSubtree());
                                break;
                            default:
                                // Unknown elements are logged. They are not consumed, so their
                                // children follow.
                                MainWindow.DumpToEventlog(11, "AppXManifest:AppPaths Unknown element=" + xP.Name);
                                break;
                        }
                        break;
                    case System.Xml.XmlNodeType.Attribute:
                        break;
                }
            }
        }
        //1.5
        private void ParseAnAppPathDetail(XmlReader xD)
        {
            // Collects the fields of one AppPath element into locals while walking its subtree.
            // Only after the loop does it build a single AppPath and add it through
            // ManifestAppPathList.AddNew. Children may therefore come in any order, and a repeated
            // child overwrites the earlier value. name starts as "" rather than null, so the
            // Length test after the loop cannot fail; the other locals stay null when their
            // element is absent.
            String name = "";
            String appPath = null;
            String pathPrefix = null;
            String appId = null;
            String acceptUrl = null;
            String saveUrl = null;

            while (xD.Read())
            {
                switch (xD.NodeType)
                {
                    case System.Xml.XmlNodeType.Element:
                        switch (xD.Name.ToUpper())
                        {
                            case "APPPATH":
                            case "APPV:APPPATH":
                                break;
                            case "NAME":
                            case "APPV:NAME":
                                try
                                {
                                    // An empty Name element reads as "", which the test after the
                                    // loop treats the same as no Name at all.
                                    name = xD.ReadElementContentAsString();
                                }
                                catch (Exception e3)
                                {
                                    MainWindow.DumpToEventlog(10, ("AppXManifest:AppPath.Name ERR=" + e3.Message));
                                }
                                break;
                            case "CANACCEPTURL":
                            case "APPV:CANACCEPTURL":
                                try
                                {
                                    acceptUrl = xD.ReadElementContentAsString();
                                }
                                catch (Exception e3)
                                {
                                    MainWindow.DumpToEventlog(10, ("AppXManifest:AppPath.CanCaptureUTL ERR=" + e3.Message));
                                }
                                break;
                            case "SAVEURL":
                            case "APPV:SAVEURL":
                                try
                                {
                                    saveUrl = xD.ReadElementContentAsString();
                                }
                                catch (Exception e3)
                                {
                                    MainWindow.DumpToEventlog(10, ("AppXManifest:AppPath.SaveURL ERR=" + e3.Message));
                                }
                                break;
                            case "APPLICATIONPATH":
                            case "APPV:APPLICATIONPATH":
                                try
                                {
                                    appPath = xD.ReadElementContentAsString();
                                }
                                catch (Exception e3)
                                {
                                    MainWindow.DumpToEventlog(10, ("AppXManifest:AppPath.ApplicationPath ERR=" + e3.Message));
                                }
                                break;
                            case "PATHENVIRONMENTVARIABLEPREFIX":
                            case "APPV:PATHENVIRONMENTVARIABLEPREFIX":
                                try
                                {
                                    pathPrefix = xD.ReadElementContentAsString();
                                }
                                catch (Exception e3)
                                {
                                    MainWindow.DumpToEventlog(10, ("AppXManifest:AppPath.PATHEnvironmentVariablePrefix ERR=" + e3.Message));
                                }
                                break;
                            case "APPLICATIONID":
                            case "APPV:APPLICATIONID":
                                try
                                {
                                    appId = xD.ReadElementContentAsString();
                                }
                                catch (Exception e3)
                                {
                                    MainWindow.DumpToEventlog(10, ("AppXManifest:AppPath.ApplicationId ERR=" + e3.Message));
                                }
                                break;
                            default:
                                MainWindow.DumpToEventlog(11, "AppXManifest:AppPath Unknown element=" + xD.Name);
                                break;
                        }
                        break;
                    case System.Xml.XmlNodeType.Attribute:
                        break;
                }
            }
            try
            {
                // Only named entries are kept. Worked example: Name "tool.exe" with
                // ApplicationPath "bin\tool.exe" and nothing else builds an AppPath whose prefix,
                // application id and both URL fields are null. A block with no Name, or an empty
                // one, is dropped without a log entry.
                if (name.Length > 0)
                {
                    // All six values are strings passed by position, so a swap in this call would
                    // still compile. The order is name, application path, PATH prefix, application
                    // id, accept-URL value, save-URL value. The source and the registry
                    // destination are fixed to AppVManifest and UNKNOWN for every entry made here.
                    AppPath path = new AppPath(AppPathSource.AppVManifest, name, appPath, pathPrefix, appId, acceptUrl, saveUrl, RegistryDest.UNKNOWN);
                    manifest.extensions.ManifestAppPathList.AddNew(path);
                }
            }
            catch (Exception e3)
            {
                MainWindow.DumpToEventlog(11, ("AppXManifest:AppPath ERR=" + e3.Message));
            }
        }

        //1.5
        private void ParseAShortcut(XmlReader xS)
        {
            // Builds one Shortcut from a Shortcut extension by copying the text of each known
            // child into the matching field, then appends it to manifest.extensions.ShortcutList
            // once the subtree is done. The Shortcut is appended even when no child was read. Each
            // child overwrites its field, so a repeated child keeps only its last value.
            Shortcut sc = new Shortcut();
            while (xS.Read())
            {
                switch (xS.NodeType)
                {
                    case System.Xml.XmlNodeType.Element:
                        switch (xS.Name.ToUpper())
                        {
                            case "EXTENSION":
                            case "APPV:EXTENSION":
                            // The sub-reader starts on the Extension element, so both the
                            // Extension and the Shortcut wrapper pass through here before the
                            // fields.
                            case "SHORTCUT":
                            case "APPV:SHORTCUT":
                                break;
                            case "FILE":
                            case "APPV:FILE":
                                try
                                {
                                    // File, Target and the other paths are kept as written;
                                    // nothing here resolves or checks them.
                                    sc.file = xS.ReadElementContentAsString();
                                }
                                catch (Exception e)
                                {
                                    MainWindow.DumpToEventlog(10, ("AppXManifest:Shortcut.File ERR=" + e.Message));
                                }
                                break;
                            case "TARGET":
                            case "APPV:TARGET":
                                try
                                {
                                    sc.target = xS.ReadElementContentAsString();
                                }
                                catch (Exception e)
                                {
                                    MainWindow.DumpToEventlog(10, ("AppXManifest:Shortcut.Target ERR=" + e.Message));
                                }
                                break;
                            case "ICON":
                            case "APPV:ICON":
                                try
                                {
                                    sc.icon = xS.ReadElementContentAsString();
                                }
                                catch (Exception e)
                                {
                                    MainWindow.DumpToEventlog(10, ("AppXManifest:Shortcut.Icon ERR=" + e.Message));
                                }
                                break;
                            case "ARGUMENTS":
                            case "APPV:ARGUMENTS":
                                try
                                {
                                    sc.arguments = xS.ReadElementContentAsString();
                                }
                                catch (Exception e)
                                {
                                    MainWindow.DumpToEventlog(10, ("AppXManifest:Shortcut.Arguments ERR=" + e.Message));
                                }
                                break;
                            case "WORKINGDIRECTORY":
                            case "APPV:WORKINGDIRECTORY":
                                try
                                {
                                    sc.workingdirectory = xS.ReadElementContentAsString();
                                }
                                catch (Exception e)
                                {
                                    MainWindow.DumpToEventlog(10, ("AppXManifest:Shortcut.WorkingDirectory ERR=" + e.Message));
                                }
                                break;
                            case "DESCRIPTION":
                            case "APPV:DESCRIPTION":
                                try
                                {
                                    sc.description = xS.ReadElementContentAsString();
                                }
                                catch (Exception e)
                                {
                                    MainWindow.DumpToEventlog(10, ("AppXManifest:Shortcut.Discription ERR=" + e.Message));
                                }
                                break;
                            case "APPUSERMODELID":
                            case "APPV:APPUSERMODELID":
                                try
                                {
                                    sc.appusermodelid = xS.ReadElementContentAsString();
                                }
                                catch (Exception e)
                                {
                                    MainWindow.DumpToEventlog(10, ("AppXManifest:Shortcut.AppUserModelId ERR=" + e.Message));
                                }
                                break;
                            case "SHOWCOMMAND":
                            case "APPV:SHOWCOMMAND":
                                try
                                {
                                    // ShowCommand is kept as text and not converted to a number.
                                    sc.showcommand = xS.ReadElementContentAsString();
                                }
                                catch (Exception e)
                                {
                                    MainWindow.DumpToEventlog(10, ("AppXManifest:Shortcut.AppUserModelId ERR=" + e.Message));
                                }
                                break;
                            case "APPLICATIONID":
                            case "APPV:APPLICATIONID":
                                try
                                {
                                    sc.applicationid = xS.ReadElementContentAsString();
                                }
                                catch (Exception e)
                                {
                                    MainWindow.DumpToEventlog(10, ("AppXManifest:Shortcut.ApplicationId ERR=" + e.Message));
                                }
                                break;
                            case "HOTKEY":
                            case "APPV:HOTKEY":
                                try
                                {
                                    sc.hotkey = xS.ReadElementContentAsString();
                                }
                                catch (Exception e)
                                {
                                    MainWindow.DumpToEventlog(10, ("AppXManifest:Shortcut.Hotkey ERR=" + e.Message));
                                }
                                break;
                            case "APPUSERMODELEXCLUDEFROMSHOWINNEWINSTALL":
                            case "APPV:APPUSERMODELEXCLUDEFROMSHOWINNEWINSTALL":
                                try
                                {
                                    // The long AppUserModelExcludeFromShowInNewInstall element is
                                    // stored in the field named aumefsini.
                                    sc.aumefsini = xS.ReadElementContentAsString();
                                }
                                catch (Exception e)
                                {
                                    MainWindow.DumpToEventlog(10, ("AppXManifest:Shortcut.ReallyLongName ERR=" + e.Message));
                                }
                                break;
                            default:
                                MainWindow.DumpToEventlog(11, "AppXManifest:Shortcut Unknown element=" + xS.Name);
                                break;
                        }
                        break;
                    case System.Xml.XmlNodeType.Attribute:
                        break;
                }
            }
            // The list is created here only if it is still null when a Shortcut is appended; after
            // that, every Shortcut extension adds to the same list.
            if (manifest.extensions.ShortcutList == null)
                manifest.extensions.ShortcutList = new List<Shortcut>();

            manifest.extensions.ShortcutList.Add(sc);
        }


        // 1.5
        private void ParseAComObject(XmlReader xC)
        {
            // Builds one ComObject from a COM extension. The X86 and X64 blocks are parsed by
            // helpers that receive com itself, while ProgIds, TypeLibraries and AppIds are parsed
            // into temporary lists and copied in. The object is appended to
            // manifest.extensions.ComObjectlist after the whole subtree has been read, so a COM
            // extension is recorded even if every part failed.
            ComObject com = new ComObject();
            while (xC.Read())
            {
                switch (xC.NodeType)
                {
                    case System.Xml.XmlNodeType.Element:
                        switch (xC.Name.ToUpper())
                        {
                            case "EXTENSION":
                            case "APPV:EXTENSION":
                            // Wrappers that pass through: the first Read lands on Extension, and
                            // the next element is COM.
                            case "COM":
                            case "APPV:COM":
                                break;
                            case "X86":
                            case "APPV:X86":
                                try
                                {
                                    // The helper writes into com.typex86 directly, so classes and
                                    // interfaces parsed before a failure inside it stay in com.
                                    ParseAComX86(xC.ReadSubtree(), com);
                                }
                                catch (Exception e1)
                                {
                                    MainWindow.DumpToEventlog(10, ("AppXManifest:COM.X86 ERR=" + e1.Message));
                                }

                                break;
                            case "X64":
                            case "APPV:X64":
                                try
                                {
                                    ParseAComX64(xC.ReadSubtree(), com);
                                }
                                catch (Exception e1)
                                {
                                    MainWindow.DumpToEventlog(10, ("AppXManifest:COM.X64 ERR=" + e1.Message));
                                }

                                break;
                            case "PROGIDS":
                            case "APPV:PROGIDS":
                                try
                                {
                                    // Each ProgId is appended to com.ProgIdList, which is used
                                    // here without a null check.
                                    foreach (ComProgId progid in ParseComProgIds(xC.ReadSubtree()))
                                    {
                                        com.ProgIdList.Add(progid);
                                    }
                                }
                                catch (Exception e1)
                                {
                                    MainWindow.DumpToEventlog(10, ("AppXManifest:COM.ProgIds ERR=" + e1.Message));
                                }

                                break;
                            case "TYPELIBRARIES":
                            case "APPV:TYPELIBRARIES":
                                // The catch for this block is empty, so a failure anywhere in the
                                // type library block is dropped without a log entry.
                                try
                                {
                                    // Unlike ProgIdList and AppIdList, TypeLibraries is created
                                    // lazily: it stays null when no block yields entries, so code
                                    // reading com must allow for a null TypeLibraries.
                                    List<ComTypeLibrary> tlList = ParseATypeLibraries(xC.ReadSubtree());

                                    if ((tlList.Count > 0) && (com.TypeLibraries == null))
                                        com.TypeLibraries = new List<ComTypeLibrary>();
                                    foreach (ComTypeLibrary tl in tlList)
                                        com.TypeLibraries.Add(tl);
                                }
                                catch { }
                                break;
                            case "APPIDS":
                            case "APPV:APPIDS":
                                try
                                {
                                    foreach (ComAppId appid in ParseComAppIds(xC.ReadSubtree()))
                                    {
                                        com.AppIdList.Add(appid);
                                    }
                                }
                                catch (Exception e1)
                                {
                                    MainWindow.DumpToEventlog(10, ("AppXManifest:COM.AppIds ERR=" + e1.Message));
                                }

                                break;
                            default:
                                MainWindow.DumpToEventlog(11, "AppXManifest:COM Unknown element=" + xC.Name);
                                break;
                        }
                        break;
                    case System.Xml.XmlNodeType.Attribute:
                        // we sampled both X86 and X64 and found that any attributes are extraneous in input, but they appear on output
                        break;
                }
            }
            // Appended once per COM extension, after all of its parts.
            manifest.extensions.ComObjectlist.Add(com);
        }

        /// <summary>
        /// Fills com.typex86 from an X86 block. Each Class becomes a ComClass in comclasslist, and
        /// each Interfaces block adds to cominterfacelist. Both lists are created lazily, so either
        /// may stay null when the block has none.
        /// </summary>
        private void ParseAComX86(XmlReader xC, ComObject com)
        {
            while (xC.Read())
            {
                switch (xC.NodeType)
                {
                    case System.Xml.XmlNodeType.Element:
                        switch (xC.Name.ToUpper())
                        {
                            case "X86":
                            case "APPV:X86":
                                // The first Read lands on the X86 wrapper, so typex86 exists
                                // before any Class or Interfaces child needs it. A second X86
                                // block in the same COM extension reuses the existing object and
                                // appends to its lists.
                                if (com.typex86 == null)
                                    com.typex86 = new Comx86();
                                break;
                            case "CLASS":
                            case "APPV:CLASS":
                                try
                                {

                                    // ParseAComXClass consumes the whole Class element, including
                                    // its nested InprocServer, LocalServer and Verbs, so none of
                                    // those reach this switch.
                                    ComClass comClass = ParseAComXClass(xC.ReadSubtree());
                                    if (comClass != null)
                                    {
                                        if (com.typex86.comclasslist == null)
                                            com.typex86.comclasslist = new List<ComClass>();
                                        com.typex86.comclasslist.Add(comClass);
                                    }
                                }
                                catch (Exception e1)
                                {
                                    MainWindow.DumpToEventlog(10, ("AppXManifest:COM.X86.Class ERR=" + e1.Message));
                                }

                                break;
                            case "INTERFACES":
                            case "APPV:INTERFACES":
                                try
                                {
                                    List<ComInterface> il = ParseAComXInterfaces(xC.ReadSubtree());

                                    // Created only when the block produced at least one interface;
                                    // an empty Interfaces block leaves cominterfacelist as it was.
                                    if ((il.Count > 0) && (com.typex86.cominterfacelist == null))
                                        com.typex86.cominterfacelist = new List<ComInterface>();
                                    foreach (ComInterface i in il)
                                        com.typex86.cominterfacelist.Add(i);
                                }
                                catch (Exception e1)
                                {
                                    MainWindow.DumpToEventlog(10, ("AppXManifest:COM.X86.Interfaces ERR=" + e1.Message));
                                }

                                break;
                            default:
                                MainWindow.DumpToEventlog(11, "AppXManifest:COM.x86 Unknown element=" + xC.Name);
                                break;
                        }
                        break;
                    case System.Xml.XmlNodeType.Attribute:
                        break;
                }
            }
        }

        /// <summary>
        /// Same walk as ParseAComX86, but it writes into com.typex64 and uses a Comx64. Classes and
        /// interfaces go through the same shared helpers, so both architectures are read
        /// identically.
        /// </summary>
        private void ParseAComX64(XmlReader xC, ComObject com)
        {
            while (xC.Read())
            {
                switch (xC.NodeType)
                {
                    case System.Xml.XmlNodeType.Element:
                        switch (xC.Name.ToUpper())
                        {
                            case "X64":
                            case "APPV:X64":
                                // As in the x86 case, created on the wrapper before any child
                                // needs it, and reused if a second X64 block appears.
                                if (com.typex64 == null)
                                    com.typex64 = new Comx64();
                                break;
                            case "CLASS":
                            case "APPV:CLASS":
                                try
                                {
                                    ComClass comClass = ParseAComXClass(xC.ReadSubtree());
                                    if (comClass != null)
                                    {
                                        if (com.typex64.comclasslist == null)
                                            com.typex64.comclasslist = new List<ComClass>();
                                        com.typex64.comclasslist.Add(comClass);
                                    }
                                }
                                catch (Exception e1)
                                {
                                    MainWindow.DumpToEventlog(10, ("AppXManifest:COM.X64.Class ERR=" + e1.Message));
                                }

                                break;
                            case "INTERFACES":
                            case "APPV:INTERFACES":
                                try
                                {
                                    List<ComInterface> il = ParseAComXInterfaces(xC.ReadSubtree());

                                    if ((il.Count > 0) && (com.typex64.cominterfacelist == null))
                                        com.typex64.cominterfacelist = new List<ComInterface>();
                                    foreach (ComInterface i in il)
                                        com.typex64.cominterfacelist.Add(i);
                                }
                                catch (Exception e1)
                                {
                                    MainWindow.DumpToEventlog(10, ("AppXManifest:COM.X64.Interfaces ERR=" + e1.Message));
                                }

                                break;
                            default:
                                MainWindow.DumpToEventlog(11, "AppXManifest:COM.x64 Unknown element=" + xC.Name);
                                break;
                        }
                        break;
                    case System.Xml.XmlNodeType.Attribute:
                        break;
                }
            }
        }

        /// <summary>
        /// Builds one ComClass from a Class element, for either architecture. Simple children are
        /// copied as text. InprocServer, LocalServer, DataFormat, MiscStatus, Verbs and Conversion
        /// are handed to their own parsers through nested sub-readers. A new object is returned
        /// every time, so a Class with no readable children still yields an entry in the caller's
        /// list.
        /// </summary>
        private ComClass ParseAComXClass(XmlReader xC)
        {
            ComClass comClass = new ComClass();
            while (xC.Read())
            {
                switch (xC.NodeType)
                {
                    case System.Xml.XmlNodeType.Element:
                        switch (xC.Name.ToUpper())
                        {
                            case "CLASS":
                            case "APPV:CLASS":
                                break;
                            case "CLASSID":
                            case "APPV:CLASSID":
                                try
                                {

                                    // ClassId and the other identifiers are kept as the text
                                    // written, braces and letter case included; nothing parses
                                    // them into GUIDs.
                                    comClass.classid = xC.ReadElementContentAsString();
                                }
                                catch (Exception e1)
                                {
                                    MainWindow.DumpToEventlog(10, ("AppXManifest:COM.X.Class.ClassId ERR=" + e1.Message));
                                }

                                break;
                            case "NAME":
                            case "APPV:NAME":
                                try
                                {
                                    comClass.name = xC.ReadElementContentAsString();
                                }
                                catch (Exception e1)
                                {
                                    MainWindow.DumpToEventlog(10, ("AppXManifest:COM.X.Class.Name ERR=" + e1.Message));
                                }

                                break;
                            case "PROGID":
                            case "APPV:PROGID":
                                try
                                {
                                    comClass.progid = xC.ReadElementContentAsString();
                                }
                                catch (Exception e1)
                                {
                                    MainWindow.DumpToEventlog(10, ("AppXManifest:COM.X.Class.ProgId ERR=" + e1.Message));
                                }

                                break;
                            case "VERSIONINDEPENDENTPROGID":
                            case "APPV:VERSIONINDEPENDENTPROGID":
                                try
                                {
                                    comClass.versionindependentprogid = xC.ReadElementContentAsString();
                                }
                                catch (Exception e1)
                                {
                                    MainWindow.DumpToEventlog(10, ("AppXManifest:COM.X.Class.VersionIndependentProgId ERR=" + e1.Message));
                                }

                                break;
                            case "TYPELIBRARYID":
                            case "APPV:TYPELIBRARYID":
                                try
                                {
                                    comClass.typelibraryid = xC.ReadElementContentAsString();
                                }
                                catch (Exception e1)
                                {
                                    MainWindow.DumpToEventlog(10, ("AppXManifest:COM.X.Class.TypeLibraryId ERR=" + e1.Message));
                                }

                                break;
                            case "INPROCSERVER":
                            case "APPV:INPROCSERVER":
                                try
                                {

                                    // InprocServer is structured, so it gets its own sub-reader.
                                    // That reader also consumes the InprocServer's Class child,
                                    // which lands in ComInprocServer.class_string and does not hit
                                    // the CLASS wrapper case above.
                                    comClass.inprocserver = ParseAComXInprocServer(xC.ReadSubtree());
                                }
                                catch (Exception e1)
                                {
                                    MainWindow.DumpToEventlog(10, ("AppXManifest:COM.X.Class.InprocServer ERR=" + e1.Message));
                                }

                                break;
                            case "INPROCHANDLER":
                            case "APPV:INPROCHANDLER":
                                try
                                {

                                    // InprocHandler is read as plain text, unlike InprocServer.
                                    comClass.inprochandler = xC.ReadElementContentAsString();
                                }
                                catch (Exception e1)
                                {
                                    MainWindow.DumpToEventlog(10, ("AppXManifest:COM.X.Class.InprocHandler ERR=" + e1.Message));
                                }

                                break;
                            case "LOCALSERVER":
                            case "APPV:LOCALSERVER":
                                try
                                {
                                    // LocalServer has its own sub-reader, so its CommandLine and
                                    // ServerExecutable are read only by ParseAComXLocalServer.
                                    comClass.localserver = ParseAComXLocalServer(xC.ReadSubtree());
                                }
                                catch (Exception e1)
                                {
                                    MainWindow.DumpToEventlog(10, ("AppXManifest:COM.X.Class.LocalServer ERR=" + e1.Message));
                                }

                                break;
                            case "SHORTDISPLAYNAME":
                            case "APPV:SHORTDISPLAYNAME":
                                try
                                {

                                    comClass.shortdisplayname = xC.ReadElementContentAsString();
                                }
                                catch (Exception e1)
                                {
                                    MainWindow.DumpToEventlog(10, ("AppXManifest:COM.X.Class.ShortDisplayName ERR=" + e1.Message));
                                }

                                break;
                            case "APPLICATIONNAME":
                            case "APPV:APPLICATIONNAME":
                                try
                                {

                                    comClass.applicationname = xC.ReadElementContentAsString();
                                }
                                catch (Exception e1)
                                {
                                    MainWindow.DumpToEventlog(10, ("AppXManifest:COM.X.Class.ApplicationName ERR=" + e1.Message));
                                }

                                break;
                            case "DATAFORMAT":
                            case "APPV:DATAFORMAT":
                                try
                                {
                                    // If ParseCommDataFormat throws, the assignment never happens,
                                    // so the whole DataFormat is lost and only the log entry
                                    // remains.
                                    comClass.DataFormat = ParseCommDataFormat(xC.ReadSubtree());
                                }
                                catch (Exception e1)
                                {
                                    MainWindow.DumpToEventlog(10, ("AppXManifest:COM.X.Class.DataFormat ERR=" + e1.Message));
                                }

                                break;
                            case "DEFAULTICON":
                            case "APPV:DEFAULTICON":
                                try
                                {

                                    comClass.defaulticon = xC.ReadElementContentAsString();
                                }
                                catch (Exception e1)
                                {
                                    MainWindow.DumpToEventlog(10, ("AppXManifest:COM.X.Class.DefaultIcon ERR=" + e1.Message));
                                }

                                break;
                            case "INSERTABLEOBJECT":
                            case "APPV:INSERTABLEOBJECT":
                                try
                                {

                                    comClass.insertableobject = xC.ReadElementContentAsString();
                                }
                                catch (Exception e1)
                                {
                                    MainWindow.DumpToEventlog(10, ("AppXManifest:COM.X.Class.InsertableObject ERR=" + e1.Message));
                                }

                                break;
                            case "MISCSTATUS":
                            case "APPV:MISCSTATUS":
                                try
                                {
                                    // MiscStatus holds a default value and an aspect list, parsed
                                    // as one structure.
                                    comClass.MiscStatus = ParseComMiscStatus(xC.ReadSubtree());
                                }
                                catch (Exception e1)
                                {
                                    MainWindow.DumpToEventlog(10, ("AppXManifest:COM.X.Class.MiscStatus ERR=" + e1.Message));
                                }

                                break;
                            case "VERBS":
                            case "APPV:VERBS":
                                try
                                {
                                    List<ComVerb> vl = ParseComVerbs(xC.ReadSubtree());

                                    // VerbList is created only when the block produced verbs and
                                    // is appended to afterwards, so two Verbs blocks in one class
                                    // combine.
                                    if ((vl.Count > 0) && (comClass.VerbList == null))
                                        comClass.VerbList = new List<ComVerb>();
                                    foreach (ComVerb v in vl)
                                        comClass.VerbList.Add(v);

                                }
                                catch (Exception e1)
                                {
                                    MainWindow.DumpToEventlog(10, ("AppXManifest:COM.X.Class.Verbs ERR=" + e1.Message));
                                }

                                break;
                            case "DEFAULTEXTENSION":
                            case "APPV:DEFAULTEXTENSION":
                                try
                                {

                                    comClass.defaultextension = xC.ReadElementContentAsString();
                                }
                                catch (Exception e1)
                                {
                                    MainWindow.DumpToEventlog(10, ("AppXManifest:COM.X.Class.DefaultExtension ERR=" + e1.Message));
                                }

                                break;
                            case "ACTIVEXCONTROL":
                            case "APPV:ACTIVEXCONTROL":
                                try
                                {

                                    comClass.activexcontrol = xC.ReadElementContentAsString();
                                }
                                catch (Exception e1)
                                {
                                    MainWindow.DumpToEventlog(10, ("AppXManifest:COM.X.Class.ActiveXControl ERR=" + e1.Message));
                                }

                                break;
                            case "APPID":
                            case "APPV:APPID":
                                try
                                {

                                    // AppId inside a Class is read as plain text here, unlike the
                                    // structured AppIds block handled at the COM level.
                                    comClass.appid = xC.ReadElementContentAsString();
                                }
                                catch (Exception e1)
                                {
                                    MainWindow.DumpToEventlog(10, ("AppXManifest:COM.X.Class.AppId ERR=" + e1.Message));
                                }

                                break;
                            case "TOOLBOXBITMAP32":
                            case "APPV:TOOLBOXBITMAP32":
                                try
                                {

                                    comClass.toolboxbitmap32 = xC.ReadElementContentAsString();
                                }
                                catch (Exception e1)
                                {
                                    MainWindow.DumpToEventlog(10, ("AppXManifest:COM.X.Class.ToolboxBitmap32 ERR=" + e1.Message));
                                }

                                break;
                            case "VERSION":
                            case "APPV:VERSION":
                                try
                                {

                                    // Version inside a Class is plain text, unlike the structured
                                    // Version under a type library's Versions.
                                    comClass.version = xC.ReadElementContentAsString();
                                }
                                catch (Exception e1)
                                {
                                    MainWindow.DumpToEventlog(10, ("AppXManifest:COM.X.Class.Version ERR=" + e1.Message));
                                }

                                break;
                            case "DISPLAYNAME":
                            case "APPV:DISPLAYNAME":
                                try
                                {

                                    comClass.displayname = xC.ReadElementContentAsString();
                                }
                                catch (Exception e1)
                                {
                                    MainWindow.DumpToEventlog(10, ("AppXManifest:COM.X.Class.DisplayName ERR=" + e1.Message));
                                }

                                break;
                            case "DISABLELOWILPROCESSISOLATION":
                            case "APPV:DISABLELOWILPROCESSISOLATION":
                                try
                                {

                                    comClass.disablelowilprocessisolation = xC.ReadElementContentAsString();
                                }
                                catch (Exception e1)
                                {
                                    MainWindow.DumpToEventlog(10, ("AppXManifest:COM.X.Class.DisableLowIlProcessIsolation ERR=" + e1.Message));
                                }

                                break;
                            case "AUTOTREATAS":
                            case "APPV:AUTOTREATAS":
                                try
                                {

                                    comClass.autotreatas = xC.ReadElementContentAsString();
                                }
                                catch (Exception e1)
                                {
                                    MainWindow.DumpToEventlog(10, ("AppXManifest:COM.X.Class.AutoTreatAs ERR=" + e1.Message));
                                }

                                break;
                            case "TREATAS":
                            case "APPV:TREATAS":
                                try
                                {

                                    comClass.treatas = xC.ReadElementContentAsString();
                                }
                                catch (Exception e1)
                                {
                                    MainWindow.DumpToEventlog(10, ("AppXManifest:COM.X.Class.TreatAs ERR=" + e1.Message));
                                }

                                break;
                            case "AUTOCONVERTTO":
                            case "APPV:AUTOCONVERTTO":
                                try
                                {

                                    comClass.autoconvertto = xC.ReadElementContentAsString();
                                }
                                catch (Exception e1)
                                {
                                    MainWindow.DumpToEventlog(10, ("AppXManifest:COM.X.Class.AutoConvertTo ERR=" + e1.Message));
                                }

                                break;
                            case "CONVERSION":
                            case "APPV:CONVERSION":
                                try
                                {
                                    // Conversion holds the Readable and ReadWritable values,
                                    // returned as one object.
                                    comClass.conversion = ParseAComXConversion(xC.ReadSubtree());
                                }
                                catch (Exception e1)
                                {
                                    MainWindow.DumpToEventlog(10, ("AppXManifest:COM.X.Class.Conversion ERR=" + e1.Message));
                                }

                                break;
                            default:
                                // Unknown children are logged and, since they are not consumed,
                                // their descendants follow into this switch.
                                MainWindow.DumpToEventlog(11, "AppXManifest:COM.X.Class Unknown element=" + xC.Name);
                                break;
                        }
                        break;
                    case System.Xml.XmlNodeType.Attribute:
                        break;
                }
            }
            return comClass;
        }

        /// <summary>
        /// Public, but writes nothing to manifest. It returns a ComInprocServer built from the
        /// sub-reader it is given, as ParseAComXClass passes for one InprocServer element. Library,
        /// ThreadingModel, Class, Assembly and RuntimeVersion are copied as text, and absent
        /// children leave their fields as created.
        /// </summary>
        public ComInprocServer ParseAComXInprocServer(XmlReader xI)
        {
            ComInprocServer inp = new ComInprocServer();
            while (xI.Read())
            {
                switch (xI.NodeType)
                {
                    case System.Xml.XmlNodeType.Element:
                        switch (xI.Name.ToUpper())
                        {
                            case "INPROCSERVER":
                            case "APPV:INPROCSERVER":
                                break;
                            case "LIBRARY":
                            case "APPV:LIBRARY":
                                try
                                {

                                    inp.library = xI.ReadElementContentAsString();
                                }
                                catch (Exception e1)
                                {
                                    MainWindow.DumpToEventlog(10, ("AppXManifest:COM.X.InprocServer.Library ERR=" + e1.Message));
                                }

                                break;
                            case "THREADINGMODEL":
                            case "APPV:THREADINGMODEL":
                                try
                                {

                                    inp.threadingmodel = xI.ReadElementContentAsString();
                                }
                                catch (Exception e1)
                                {
                                    MainWindow.DumpToEventlog(10, ("AppXManifest:COM.X.InprocServer.ThreadingModel ERR=" + e1.Message));
                                }

                                break;
                            case "CLASS":
                            case "APPV:CLASS":
                                try
                                {

                                    // The Class child of an InprocServer is kept in class_string,
                                    // separate from any ComClass fields.
                                    inp.class_string = xI.ReadElementContentAsString();
                                }
                                catch (Exception e1)
                                {
                                    MainWindow.DumpToEventlog(10, ("AppXManifest:COM.X.InprocServer.Class ERR=" + e1.Message));
                                }

                                break;
                            case "ASSEMBLY":
                            case "APPV:ASSEMBLY":
                                try
                                {

                                    inp.assembly = xI.ReadElementContentAsString();
                                }
                                catch (Exception e1)
                                {
                                    MainWindow.DumpToEventlog(10, ("AppXManifest:COM.X.InprocServer.Assembly ERR=" + e1.Message));
                                }

                                break;
                            case "RUNTIMEVERSION":
                            case "APPV:RUNTIMEVERSION":
                                try
                                {

                                    // RuntimeVersion is stored as text, without interpretation.
                                    inp.runtimeversion = xI.ReadElementContentAsString();
                                }
                                catch (Exception e1)
                                {
                                    MainWindow.DumpToEventlog(10, ("AppXManifest:COM.X.InprocServer.RuntimeVersion ERR=" + e1.Message));
                                }

                                break;
                            default:
                                MainWindow.DumpToEventlog(11, "AppXManifest:COM.X.InprocServer Unknown element=" + xI.Name);
                                break;
                        }
                        break;
                    case System.Xml.XmlNodeType.Attribute:
                        break;
                }
            }
            return inp;
        }

        /// <summary>
        /// Public and, like ParseAComXInprocServer, touches nothing outside its result. It returns
        /// a ComLocalServer with the CommandLine and ServerExecutable texts of one LocalServer
        /// element; absent children leave their fields as created.
        /// </summary>
        public ComLocalServer ParseAComXLocalServer(XmlReader xI)
        {
            ComLocalServer inp = new ComLocalServer();
            while (xI.Read())
            {
                switch (xI.NodeType)
                {
                    case System.Xml.XmlNodeType.Element:
                        switch (xI.Name.ToUpper())
                        {
                            case "LOCALSERVER":
                            case "APPV:LOCALSERVER":
                                break;
                            case "COMMANDLINE":
                            case "APPV:COMMANDLINE":
                                try
                                {

                                    inp.commandline = xI.ReadElementContentAsString();
                                }
                                catch (Exception e1)
                                {
                                    MainWindow.DumpToEventlog(10, ("AppXManifest:COM.X.Local.CommandLine ERR=" + e1.Message));
                                }

                                break;
                            case "SERVEREXECUTABLE":
                            case "APPV:SERVEREXECUTABLE":
                                try
                                {

                                    inp.serverexecutable = xI.ReadElementContentAsString();
                                }
                                catch (Exception e1)
                                {
                                    MainWindow.DumpToEventlog(10, ("AppXManifest:COM.X.Local.ServerExecutable ERR=" + e1.Message));
                                }

                                break;
                            default:
                                MainWindow.DumpToEventlog(11, "AppXManifest:COM.X.LocalServer Unknown element=" + xI.Name);
                                break;
                        }
                        break;
                    case System.Xml.XmlNodeType.Attribute:
                        break;
                }
            }
            return inp;
        }

        /// <summary>
        /// Returns a ComConversion built from one Conversion element by copying the Readable and
        /// ReadWritable texts. Like the other public helpers, it touches nothing outside the object
        /// it returns.
        /// </summary>
        public ComConversion ParseAComXConversion(XmlReader xC)
        {
            ComConversion conversion = new ComConversion();
            while (xC.Read())
            {
                switch (xC.NodeType)
                {
                    case System.Xml.XmlNodeType.Element:
                        switch (xC.Name.ToUpper())
                        {
                            case "CONVERSION":
                            case "APPV:CONVERSION":
                                break;
                            case "READABLE":
                            case "APPV:READABLE":
                                try
                                {

                                    conversion.Readable = xC.ReadElementContentAsString();
                                }
                                catch (Exception e1)
                                {
                                    MainWindow.DumpToEventlog(10, ("AppXManifest:COM.X.Conversion.Readable ERR=" + e1.Message));
                                }

                                break;
                            case "READWRITABLE":
                            case "APPV:READWRITABLE":
                                try
                                {

                                    conversion.ReadWritable = xC.ReadElementContentAsString();
                                }
                                catch (Exception e1)
                                {
                                    MainWindow.DumpToEventlog(10, ("AppXManifest:COM.X.Conversion.ReadWritable ERR=" + e1.Message));
                                }

                                break;
                            default:
                                MainWindow.DumpToEventlog(11, "AppXManifest:COM.X.Conversion Unknown element=" + xC.Name);
                                break;
                        }
                        break;
                    case System.Xml.XmlNodeType.Attribute:
                        break;
                }
            }
            return conversion;
        }

        /// <summary>
        /// Collects one ComInterface per Interface element in an Interfaces block and returns the
        /// list, which is empty when there are none. The caller decides from the count whether to
        /// create its own list.
        /// </summary>
        private List<ComInterface> ParseAComXInterfaces(XmlReader xC)
        {

            List<ComInterface> comInterfaceList = new List<ComInterface>();

            while (xC.Read())
            {
                System.Xml.XmlNodeType nType = xC.NodeType;
                switch (nType)
                {
                    case System.Xml.XmlNodeType.Element:
                        String name = xC.Name.ToUpper();
                        switch (name)
                        {
                            case "INTERFACES":
                            case "APPV:INTERFACES":
                                break;
                            case "INTERFACE":
                            case "APPV:INTERFACE":
                                try
                                {

                                    ComInterface interf = new ComInterface();
                                    // ParseAComXInterface consumes the Interface element, so its
                                    // InterfaceId, NumMethods and TypeLibrary children are read
                                    // only there.
                                    interf = ParseAComXInterface(xC.ReadSubtree());
                                    if (interf != null)
                                    {
                                        comInterfaceList.Add(interf);
                                    }
                                }
                                catch (Exception e1)
                                {
                                    MainWindow.DumpToEventlog(10, ("AppXManifest:COM.X.Class.Interface ERR=" + e1.Message));
                                }

                                break;
                            default:
                                MainWindow.DumpToEventlog(11, "AppXManifest:COM.X.Class.Interfaces Unknown element=" + xC.Name);
                                break;
                        }
                        break;
                    case System.Xml.XmlNodeType.Attribute:
                        break;
                }
            }
            return comInterfaceList;
        }


        /// <summary>
        /// Builds one ComInterface from an Interface element: identifiers, description and base
        /// interface as text, NumMethods as an integer, and an optional TypeLibrary through
        /// ParseATypeLibraries.
        /// </summary>
        private ComInterface ParseAComXInterface(XmlReader xC)
        {

            ComInterface interf = new ComInterface();

            while (xC.Read())
            {
                switch (xC.NodeType)
                {
                    case System.Xml.XmlNodeType.Element:
                        switch (xC.Name.ToUpper())
                        {
                            case "INTERFACE":
                            case "APPV:INTERFACE":
                                break;
                            case "INTERFACEID":
                            case "APPV:INTERFACEID":
                                try
                                {

                                    interf.interfaceid = xC.ReadElementContentAsString();
                                }
                                catch (Exception e1)
                                {
                                    MainWindow.DumpToEventlog(10, ("AppXManifest:COM.X.Class.Interface.InterfaceId ERR=" + e1.Message));
                                }

                                break;
                            case "DESCRIPTION":
                            case "APPV:DESCRIPTION":
                                try
                                {

                                    interf.description = xC.ReadElementContentAsString();
                                }
                                catch (Exception e1)
                                {
                                    MainWindow.DumpToEventlog(10, ("AppXManifest:COM.X.Class.Interface.Description ERR=" + e1.Message));
                                }

                                break;
                            case "NUMMETHODS":
                            case "APPV:NUMMETHODS":
                                try
                                {

                                    // Parsed as an integer, not text. Worked example: "7" gives 7,
                                    // while "seven" or an empty element throws; the failure is
                                    // logged and nummethods keeps its previous value.
                                    interf.nummethods = xC.ReadElementContentAsInt();
                                }
                                catch (Exception e1)
                                {
                                    MainWindow.DumpToEventlog(10, ("AppXManifest:COM.X.Class.Interface.NumMethods ERR=" + e1.Message));
                                }

                                break;
                            case "PROXYSTUBCLASSID":
                            case "APPV:PROXYSTUBCLASSID":
                                try
                                {

                                    interf.proxystubclassid = xC.ReadElementContentAsString();
                                }
                                catch (Exception e1)
                                {
                                    MainWindow.DumpToEventlog(10, ("AppXManifest:COM.X.Class.Interface.ProxyStubClassId ERR=" + e1.Message));
                                }

                                break;
                            case "TYPELIBRARY":
                            case "APPV:TYPELIBRARY":
                                try
                                {
                                    // The sub-reader's root here is the TypeLibrary element
                                    // itself, so ParseATypeLibraries matches it on its first Read
                                    // and returns a list holding that single library.
                                    List<AppV_SelfServe.Classes.AppVManifest.ComTypeLibrary> tl = ParseATypeLibraries(xC.ReadSubtree());

                                    // TypeLibraryList is created only when something was parsed,
                                    // so it may stay null for an interface without a type library.
                                    if ((tl.Count > 0) && (interf.TypeLibraryList == null))
                                        interf.TypeLibraryList = new List<ComTypeLibrary>();
                                    foreach (ComTypeLibrary t in tl)
                                        interf.TypeLibraryList.Add(t);

                                }
                                catch (Exception e1)
                                {
                                    MainWindow.DumpToEventlog(10, ("AppXManifest:COM.X.TypeLibraries.TypeLibrary ERR=" + e1.Message));
                                }

                                break;
                            case "BASEINTERFACE":
                            case "APPV:BASEINTERFACE":
                                try
                                {

                                    interf.baseinterface = xC.ReadElementContentAsString();
                                }
                                catch (Exception e1)
                                {
                                    MainWindow.DumpToEventlog(10, ("AppXManifest:COM.X.Class.Interface.BaseInterface ERR=" + e1.Message));
                                }

                                break;

                            default:
                                MainWindow.DumpToEventlog(11, "AppXManifest:COM.X.Class.Interface Unknown element=" + xC.Name);
                                break;
                        }
                        break;
                    case System.Xml.XmlNodeType.Attribute:
                        break;
                }
            }
            return interf;
        }

        /// <summary>
        /// Collects one ComProgId per ProgId element in a ProgIds block and returns the list in
        /// document order, empty when there are none.
        /// </summary>
        private List<ComProgId> ParseComProgIds(XmlReader xC)
        {
            List<ComProgId> comprogidlist = new List<ComProgId>();
            while (xC.Read())
            {
                System.Xml.XmlNodeType nType = xC.NodeType;
                switch (nType)
                {
                    case System.Xml.XmlNodeType.Element:
                        String name = xC.Name.ToUpper();
                        switch (name)
                        {
                            case "PROGIDS":
                            case "APPV:PROGIDS":
                                break;
                            case "PROGID":
                            case "APPV:PROGID":
                                try
                                {

                                    ComProgId progid = new ComProgId();
                                    // The sub-reader consumes the ProgId element, so Name, ClassId
                                    // and the StdFileEditingProtocol block are read only inside
                                    // ParseAComProgId.
                                    progid = ParseAComProgId(xC.ReadSubtree());
                                    if (progid != null)
                                    {
                                        comprogidlist.Add(progid);
                                    }
                                }
                                catch (Exception e1)
                                {
                                    MainWindow.DumpToEventlog(10, ("AppXManifest:COM.X.ProgId ERR=" + e1.Message));
                                }

                                break;
                            default:
                                MainWindow.DumpToEventlog(11, "AppXManifest:COM.X.ProgIds Unknown element=" + xC.Name);
                                break;
                        }
                        break;
                    case System.Xml.XmlNodeType.Attribute:
                        break;
                }
            }
            return comprogidlist;
        }




        /// <summary>
        /// Builds one ComProgId from a ProgId element. Scalar children are copied as text, and
        /// StdFileEditingProtocol is parsed as a nested structure.
        /// </summary>
        private ComProgId ParseAComProgId(XmlReader xC)
        {
            ComProgId comprogid = new ComProgId();

            while (xC.Read())
            {
                switch (xC.NodeType)
                {

                    case System.Xml.XmlNodeType.Element:
                        switch (xC.Name.ToUpper())
                        {

                            // Here ProgId wraps a structured entry. The same name inside a Class
                            // element is a text field and is read by ParseAComXClass instead.
                            case "PROGID":
                            case "APPV:PROGID":
                                break;
                            case "NAME":
                            case "APPV:NAME":
                                try
                                {

                                    comprogid.name = xC.ReadElementContentAsString();
                                }
                                catch (Exception e1)
                                {
                                    MainWindow.DumpToEventlog(10, ("AppXManifest:COM.ProgId.Name ERR=" + e1.Message));
                                }

                                break;
                            case "DESCRIPTION":
                            case "APPV:DESCRIPTION":
                                try
                                {

                                    comprogid.description = xC.ReadElementContentAsString();
                                }
                                catch (Exception e1)
                                {
                                    MainWindow.DumpToEventlog(10, ("AppXManifest:COM.ProgId.Description ERR=" + e1.Message));
                                }

                                break;
                            case "CLASSID":
                            case "APPV:CLASSID":
                                try
                                {

                                    comprogid.classid = xC.ReadElementContentAsString();
                                }
                                catch (Exception e1)
                                {
                                    MainWindow.DumpToEventlog(10, ("AppXManifest:COM.ProgId.ClassId ERR=" + e1.Message));
                                }

                                break;
                            case "CURRENTVERSIONPROGID":
                            case "APPV:CURRENTVERSIONPROGID":
                                try
                                {

                                    comprogid.currentversionprogid = xC.ReadElementContentAsString();
                                }
                                catch (Exception e1)
                                {
                                    MainWindow.DumpToEventlog(10, ("AppXManifest:COM.ProgId.CurrentVersionProgid ERR=" + e1.Message));
                                }

                                break;
                            case "INSERTABLEOBJECT":
                            case "APPV:INSERTABLEOBJECT":
                                try
                                {

                                    comprogid.insertableobject = xC.ReadElementContentAsString();
                                }
                                catch (Exception e1)
                                {
                                    MainWindow.DumpToEventlog(10, ("AppXManifest:COM.ProgId.InsertableObject ERR=" + e1.Message));
                                }

                                break;
                            case "STDFILEEDITINGPROTOCOL":
                            case "APPV:STDFILEEDITINGPROTOCOL":
                                try
                                {
                                    // Parsed as its own structure, holding a server name and a
                                    // verb list.
                                    comprogid.StdFileEditingProtocol = ParseComStdFileEditingProtocol(xC.ReadSubtree());
                                }
                                catch (Exception e1)
                                {
                                    MainWindow.DumpToEventlog(10, ("AppXManifest:COM.ProgId.StdFileEditingProtocol ERR=" + e1.Message));
                                }

                                break;
                            default:
                                MainWindow.DumpToEventlog(11, "AppXManifest:COM.X.ProgId Unknown element=" + xC.Name);
                                break;
                        }
                        break;
                    case System.Xml.XmlNodeType.Attribute:
                        break;
                }
            }
            return comprogid;
        }



        /// <summary>
        /// Collects one ComAppId per AppId element in an AppIds block; the list is returned even
        /// when empty.
        /// </summary>
        private List<ComAppId> ParseComAppIds(XmlReader xC)
        {
            List<ComAppId> appidslist = new List<ComAppId>();

            while (xC.Read())
            {
                System.Xml.XmlNodeType nType = xC.NodeType;
                switch (nType)
                {
                    case System.Xml.XmlNodeType.Element:
                        String name = xC.Name.ToUpper();
                        switch (name)
                        {
                            case "APPIDS":
                            case "APPV:APPIDS":
                                break;
                            case "APPID":
                            case "APPV:APPID":
                                try
                                {

                                    ComAppId ap = new ComAppId();
                                    // ParseAComAppId consumes the whole AppId element, so its Name
                                    // and RunAs are read only there.
                                    ap = ParseAComAppId(xC.ReadSubtree());
                                    if (ap != null)
                                    {
                                        appidslist.Add(ap);
                                    }
                                }
                                catch (Exception e1)
                                {
                                    MainWindow.DumpToEventlog(10, ("AppXManifest:COM.X.AppId ERR=" + e1.Message));
                                }

                                break;
                            default:
                                MainWindow.DumpToEventlog(11, "AppXManifest:COM.X.AppIds Unknown element=" + xC.Name);
                                break;
                        }
                        break;
                    case System.Xml.XmlNodeType.Attribute:
                        break;
                }
            }
            return appidslist;
        }



        /// <summary>
        /// Builds one ComAppId from an AppId element by copying Name and RunAs as text.
        /// </summary>
        private ComAppId ParseAComAppId(XmlReader xC)
        {

            ComAppId appid = new ComAppId();

            while (xC.Read())
            {
                switch (xC.NodeType)
                {
                    case System.Xml.XmlNodeType.Element:
                        switch (xC.Name.ToUpper())
                        {
                            // Under AppIds this name is the wrapper; inside a Class the same name
                            // is a text field read by ParseAComXClass.
                            case "APPID":
                            case "APPV:APPID":
                                break;
                            case "NAME":
                            case "APPV:NAME":
                                try
                                {

                                    appid.name = xC.ReadElementContentAsString();
                                }
                                catch (Exception e1)
                                {
                                    MainWindow.DumpToEventlog(10, ("AppXManifest:COM.AppId.Name ERR=" + e1.Message));
                                }

                                break;
                            case "RUNAS":
                            case "APPV:RUNAS":
                                try
                                {

                                    appid.runas = xC.ReadElementContentAsString();
                                }
                                catch (Exception e1)
                                {
                                    MainWindow.DumpToEventlog(10, ("AppXManifest:COM.AppId.RunAs ERR=" + e1.Message));
                                }

                                break;
                            default:
                                MainWindow.DumpToEventlog(11, "AppXManifest:COM.X.AppId Unknown element=" + xC.Name);
                                break;
                        }
                        break;
                    case System.Xml.XmlNodeType.Attribute:
                        break;
                }
            }
            return appid;
        }

        // note that this holds Type libraries, Typelibrary and Library, so we need to special case
        private List<ComTypeLibrary> ParseATypeLibraries(XmlReader xC)
        {
            // Returns every TypeLibrary found under the sub-reader, each parsed by
            // ParseAnComTypeLibrary, in document order; the list is empty when none is found.
            List<ComTypeLibrary> tl = new List<ComTypeLibrary>();
            while (xC.Read())
            {
                System.Xml.XmlNodeType nType = xC.NodeType;
                switch (nType)
                {
                    case System.Xml.XmlNodeType.Element:
                        String name = xC.Name.ToUpper();
                        switch (name)
                        {
                            // for interfaces
                            case "INTERFACE":
                            case "APPV:INTERFACE":
                                break;
                            // for Com TypeLibraries
                            case "TYPELIBRARIES":
                            case "APPV:TYPELIBRARIES":
                                break;
                            // How the two callers reach this case: from ParseAComObject the root
                            // is TypeLibraries, and each TypeLibrary child becomes one entry. From
                            // ParseAComXInterface the root is a TypeLibrary element, so this case
                            // fires on the very first Read and that element alone becomes the
                            // single entry.
                            case "TYPELIBRARY":
                            case "APPV:TYPELIBRARY":
                                try
                                {

                                    // A nested sub-reader consumes the TypeLibrary element, so its
                                    // Versions and other children never reach this switch.
                                    ComTypeLibrary t = ParseAnComTypeLibrary(xC.ReadSubtree());
                                    if (t != null)
                                    {
                                        tl.Add(t);
                                    }
                                }
                                catch (Exception e1)
                                {
                                    MainWindow.DumpToEventlog(10, ("AppXManifest:COM.X.TypeLibraries.TypeLibrary ERR=" + e1.Message));
                                }

                                break;
                            default:
                                MainWindow.DumpToEventlog(11, "AppXManifest:COM.X.TypeLibraries Unknown element=" + xC.Name);
                                break;
                        }
                        break;
                    case System.Xml.XmlNodeType.Attribute:
                        break;
                }
            }
            return tl;
        }

   
        /// <summary>
        /// Builds one ComTypeLibrary. Two shapes are accepted: one with a Versions list, parsed
        /// into versions, and one with a single VersionNumber child stored directly. A library that
        /// carries both gets both fields filled.
        /// </summary>
        private ComTypeLibrary ParseAnComTypeLibrary(XmlReader xC)
        {
            ComTypeLibrary tl = new ComTypeLibrary();
            while (xC.Read())
            {
                switch (xC.NodeType)
                {
                    case System.Xml.XmlNodeType.Element:
                        switch (xC.Name.ToUpper())
                        {
                            case "TYPELIBRARY":
                            case "APPV:TYPELIBRARY":
                                break;
                            case "TYPELIBRARYID":
                            case "APPV:TYPELIBRARYID":
                                try
                                {

                                    tl.TypeLibraryId = xC.ReadElementContentAsString();
                                }
                                catch (Exception e1)
                                {
                                    MainWindow.DumpToEventlog(10, ("AppXManifest:COM.X.TypeLibraries.TypeLibraryId ERR=" + e1.Message));
                                }

                                break;
                            case "VERSIONS":
                            case "APPV:VERSIONS":
                                try
                                {
                                    List<ComTypeLibraryVersion> tlVl = ParseAComTypeLibraryVersions(xC.ReadSubtree());

                                    // versions is created only when the block produced entries and
                                    // is appended to afterwards, so two Versions blocks in one
                                    // library combine.
                                    if ((tlVl.Count > 0) && (tl.versions == null))
                                        tl.versions = new List<ComTypeLibraryVersion>();
                                    foreach (ComTypeLibraryVersion tlV in tlVl)
                                        tl.versions.Add(tlV);

                                }
                                catch (Exception e1)
                                {
                                    MainWindow.DumpToEventlog(10, ("AppXManifest:COM.X.TypeLibraries.Versions ERR=" + e1.Message));
                                }

                                break;
                            case "VERSIONNUMBER":
                            case "APPV:VERSIONNUMBER":
                                try
                                {

                                    tl.versionnumber = xC.ReadElementContentAsString();
                                }
                                catch (Exception e1)
                                {
                                    MainWindow.DumpToEventlog(10, ("AppXManifest:COM.X.TypeLibraries.Version ERR=" + e1.Message));
                                }

                                break;
                            default:
                                MainWindow.DumpToEventlog(11, "AppXManifest:COM.X.TypeLibraries.Library Unknown element=" + xC.Name);
                                break;
                        }
                        break;
                    case System.Xml.XmlNodeType.Attribute:
                        break;
                }
            }
            return tl;
        }



        /// <summary>
        /// Collects one ComTypeLibraryVersion per Version element of a Versions block; an empty
        /// block gives an empty list.
        /// </summary>
        private List<ComTypeLibraryVersion> ParseAComTypeLibraryVersions(XmlReader xC)
        {
            List<ComTypeLibraryVersion> comTypeLibraryVersionlist = new List<ComTypeLibraryVersion>();

            while (xC.Read())
            {
                System.Xml.XmlNodeType nType = xC.NodeType;
                switch (nType)
                {
                    case System.Xml.XmlNodeType.Element:
                        String name = xC.Name.ToUpper();
                        switch (name)
                        {
                            case "VERSIONS":
                            case "APPV:VERSIONS":
                                break;
                            // Here Version is a structured wrapper, unlike the text Version field
                            // of a ComClass.
                            case "VERSION":
                            case "APPV:VERSION":
                                try
                                {

                                    ComTypeLibraryVersion tlVer = ParseAnComTypeLibraryVersion(xC.ReadSubtree());
                                    if (tlVer != null)
                                    {
                                        comTypeLibraryVersionlist.Add(tlVer);
                                    }
                                }
                                catch (Exception e1)
                                {
                                    MainWindow.DumpToEventlog(10, ("AppXManifest:COM.TypeLibrary.Version ERR=" + e1.Message));
                                }

                                break;
                            default:
                                MainWindow.DumpToEventlog(11, "AppXManifest:COM.TypeLibrary.Versions Unknown element=" + xC.Name);
                                break;
                        }
                        break;
                    case System.Xml.XmlNodeType.Attribute:
                        break;
                }
            }
            return comTypeLibraryVersionlist;
        }

        /// <summary>
        /// Builds one type library version: VersionNumber, Name, Flags and HelpDirectory as text,
        /// plus a Libraries block parsed into per-platform library entries.
        /// </summary>
        private ComTypeLibraryVersion ParseAnComTypeLibraryVersion(XmlReader xC)
        {
            ComTypeLibraryVersion ctlv = new ComTypeLibraryVersion();

            while (xC.Read())
            {
                switch (xC.NodeType)
                {
                    case System.Xml.XmlNodeType.Element:
                        switch (xC.Name.ToUpper())
                        {

                            case "VERSION":
                            case "APPV:VERSION":
                                break;
                            case "VERSIONNUMBER":
                            case "APPV:VERSIONNUMBER":
                                try
                                {

                                    ctlv.versionnumber = xC.ReadElementContentAsString();
                                }
                                catch (Exception e1)
                                {
                                    MainWindow.DumpToEventlog(10, ("AppXManifest:COM.TypeLibrary.Version.VersionNumber ERR=" + e1.Message));
                                }

                                break;
                            case "NAME":
                            case "APPV:NAME":
                                try
                                {

                                    ctlv.name = xC.ReadElementContentAsString();
                                }
                                catch (Exception e1)
                                {
                                    MainWindow.DumpToEventlog(10, ("AppXManifest:COM.TypeLibrary.Version.Name ERR=" + e1.Message));
                                }

                                break;
                            case "FLAGS":
                            case "APPV:FLAGS":
                                try
                                {

                                    // Flags is kept as text; no numeric decoding is done here.
                                    ctlv.flags = xC.ReadElementContentAsString();
                                }
                                catch (Exception e1)
                                {
                                    MainWindow.DumpToEventlog(10, ("AppXManifest:COM.TypeLibrary.Version.Flags ERR=" + e1.Message));
                                }

                                break;
                            case "HELPDIRECTORY":
                            case "APPV:HELPDIRECTORY":
                                try
                                {

                                    ctlv.helpdirectory = xC.ReadElementContentAsString();
                                }
                                catch (Exception e1)
                                {
                                    MainWindow.DumpToEventlog(10, ("AppXManifest:COM.TypeLibrary.Version.HelpDirectory ERR=" + e1.Message));
                                }

                                break;
                            case "LIBRARIES":
                            case "APPV:LIBRARIES":
                                try
                                {
                                    List<ComTypeLibraryVersionLibrary> ll = ParseComTypeLibraryLibraries(xC.ReadSubtree());

                                    // libraries is created only when at least one Library was
                                    // parsed, and is appended to afterwards.
                                    if ((ll.Count > 0) && (ctlv.libraries == null))
                                        ctlv.libraries = new List<ComTypeLibraryVersionLibrary>();
                                    foreach (ComTypeLibraryVersionLibrary l in ll)
                                        ctlv.libraries.Add(l);
                                }
                                catch (Exception e1)
                                {
                                    MainWindow.DumpToEventlog(10, ("AppXManifest:COM.TypeLibrary.Version.VersionNumber ERR=" + e1.Message));
                                }

                                break;
                            default:
                                MainWindow.DumpToEventlog(11, "AppXManifest:COM.TypeLibrary.Version Unknown element=" + xC.Name);
                                break;
                        }
                        break;
                    case System.Xml.XmlNodeType.Attribute:
                        break;
                }
            }
            return ctlv;
        }




        /// <summary>
        /// Collects one ComTypeLibraryVersionLibrary per Library element of a Libraries block, in
        /// document order.
        /// </summary>
        private List<ComTypeLibraryVersionLibrary> ParseComTypeLibraryLibraries(XmlReader xC)
        {
            List<ComTypeLibraryVersionLibrary> comTypeLibraryVersionLibraryList = new List<ComTypeLibraryVersionLibrary>();

            while (xC.Read())
            {
                System.Xml.XmlNodeType nType = xC.NodeType;
                switch (nType)
                {
                    case System.Xml.XmlNodeType.Element:
                        String name = xC.Name.ToUpper();
                        switch (name)
                        {
                            case "LIBRARIES":
                            case "APPV:LIBRARIES":
                                break;
                            case "LIBRARY":
                            case "APPV:LIBRARY":
                                try
                                {

                                    ComTypeLibraryVersionLibrary l = ParseAnComTypeLibraryLibrary(xC.ReadSubtree());
                                    if (l != null)
                                    {
                                        comTypeLibraryVersionLibraryList.Add(l);
                                    }
                                }
                                catch (Exception e1)
                                {
                                    MainWindow.DumpToEventlog(10, ("AppXManifest:COM.TypeLibrary.Version.Library ERR=" + e1.Message));
                                }

                                break;
                            default:
                                MainWindow.DumpToEventlog(11, "AppXManifest:COM.TypeLibrary.Version.Libraries Unknown element=" + xC.Name);
                                break;
                        }
                        break;
                    case System.Xml.XmlNodeType.Attribute:
                        break;
                }
            }
            return comTypeLibraryVersionLibraryList;
        }



        /// <summary>
        /// Builds one library entry holding Index and the Win32 and Win64 texts. A platform that is
        /// not present keeps its field as created.
        /// </summary>
        private ComTypeLibraryVersionLibrary ParseAnComTypeLibraryLibrary(XmlReader xC)
        {
            ComTypeLibraryVersionLibrary ctlvl = new ComTypeLibraryVersionLibrary();

            while (xC.Read())
            {
                switch (xC.NodeType)
                {
                    case System.Xml.XmlNodeType.Element:
                        switch (xC.Name.ToUpper())
                        {
                            // Under Libraries this name wraps an entry; under InprocServer the
                            // same name is a text field read by ParseAComXInprocServer.
                            case "LIBRARY":
                            case "APPV:LIBRARY":
                                break;
                            case "INDEX":
                            case "APPV:INDEX":
                                try
                                {

                                    ctlvl.index = xC.ReadElementContentAsString();
                                }
                                catch (Exception e1)
                                {
                                    MainWindow.DumpToEventlog(10, ("AppXManifest:COM.TypeLibrary.Version.Library.Index ERR=" + e1.Message));
                                }

                                break;
                            case "WIN32":
                            case "APPV:WIN32":
                                try
                                {

                                    ctlvl.win32 = xC.ReadElementContentAsString();
                                }
                                catch (Exception e1)
                                {
                                    MainWindow.DumpToEventlog(10, ("AppXManifest:COM.TypeLibrary.Version.Library.Win32 ERR=" + e1.Message));
                                }

                                break;
                            case "WIN64":
                            case "APPV:WIN64":
                                try
                                {

                                    ctlvl.win64 = xC.ReadElementContentAsString();
                                }
                                catch (Exception e1)
                                {
                                    MainWindow.DumpToEventlog(10, ("AppXManifest:COM.TypeLibrary.Version.Library.Win64 ERR=" + e1.Message));
                                }

                                break;
                            default:
                                MainWindow.DumpToEventlog(11, "AppXManifest:COM.TypeLibrary.Version.Libraries.Library Unknown element=" + xC.Name);
                                break;
                        }
                        break;
                    case System.Xml.XmlNodeType.Attribute:
                        break;
                }
            }
            return ctlvl;
        }

        /// <summary>
        /// Builds a ComDataFormat from a DataFormat element: a Default text, and a Formats list
        /// parsed by ParseComFormats.
        /// </summary>
        private ComDataFormat ParseCommDataFormat(XmlReader xC)
        {
            ComDataFormat datafmt = new ComDataFormat();

            while (xC.Read())
            {
                switch (xC.NodeType)
                {
                    case System.Xml.XmlNodeType.Element:
                        switch (xC.Name.ToUpper())
                        {
                            case "DATAFORMAT":
                            case "APPV:DATAFORMAT":
                                break;
                            case "DEFAULT":
                            case "APPV:DEFAULT":
                                // This read has no local try, unlike its neighbours. A failure
                                // here leaves the method, and the caller's catch drops the whole
                                // DataFormat.
                                datafmt.Default = xC.ReadElementContentAsString();
                                break;
                            case "FORMATS":
                            case "APPV:FORMATS":
                                try
                                {
                                    List<ComFormat> cfl = ParseComFormats(xC.ReadSubtree());

                                    // FormatsList is created only when the block produced formats,
                                    // and is appended to afterwards.
                                    if ((cfl.Count > 0) && (datafmt.FormatsList == null))
                                        datafmt.FormatsList = new List<ComFormat>();
                                    foreach (ComFormat cf in cfl)
                                        datafmt.FormatsList.Add(cf);
                                }
                                catch (Exception e1)
                                {
                                    MainWindow.DumpToEventlog(10, ("AppXManifest:COM.DataFormat.Formats ERR=" + e1.Message));
                                }

                                break;
                            default:
                                MainWindow.DumpToEventlog(11, "AppXManifest:COM.DataFormat Unknown element=" + xC.Name);
                                break;
                        }
                        break;
                    case System.Xml.XmlNodeType.Attribute:
                        break;
                }
            }
            return datafmt;
        }



        /// <summary>
        /// Collects one ComFormat per Format element. Every parsed Format is added, including one
        /// whose Index and Value were both unreadable.
        /// </summary>
        private List<ComFormat> ParseComFormats(XmlReader xC)
        {
            List<ComFormat> cfl = new List<ComFormat>();

            while (xC.Read())
            {
                System.Xml.XmlNodeType nType = xC.NodeType;
                switch (nType)
                {
                    case System.Xml.XmlNodeType.Element:
                        String name = xC.Name.ToUpper();
                        switch (name)
                        {
                            case "FORMATS":
                            case "APPV:FORMATS":
                                break;
                            case "FORMAT":
                            case "APPV:FORMAT":
                                try
                                {

                                    ComFormat cf = ParseAComFormat(xC.ReadSubtree());
                                    cfl.Add(cf);
                                }
                                catch (Exception e1)
                                {
                                    MainWindow.DumpToEventlog(10, ("AppXManifest:COM.DataFormat.Formats.Format ERR=" + e1.Message));
                                }

                                break;
                            default:
                                MainWindow.DumpToEventlog(11, "AppXManifest:COM.DataFormat.Formats Unknown element=" + xC.Name);
                                break;
                        }
                        break;
                    case System.Xml.XmlNodeType.Attribute:
                        break;
                }
            }
            return cfl;
        }
        /// <summary>
        /// Builds one ComFormat with its Index and Value texts.
        /// </summary>
        private ComFormat ParseAComFormat(XmlReader xC)
        {
            ComFormat cf = new ComFormat();

            while (xC.Read())
            {
                switch (xC.NodeType)
                {
                    case System.Xml.XmlNodeType.Element:
                        switch (xC.Name.ToUpper())
                        {
                            case "FORMAT":
                            case "APPV:FORMAT":
                                break;
                            case "INDEX":
                            case "APPV:INDEX":
                                try
                                {

                                    // Index stays text; nothing converts it to a number or checks
                                    // it against other formats.
                                    cf.index = xC.ReadElementContentAsString();
                                }
                                catch (Exception e1)
                                {
                                    MainWindow.DumpToEventlog(10, ("AppXManifest:COM.DataFormat.Format.Index ERR=" + e1.Message));
                                }

                                break;
                            case "VALUE":
                            case "APPV:VALUE":
                                try
                                {

                                    cf.value = xC.ReadElementContentAsString();
                                }
                                catch (Exception e1)
                                {
                                    MainWindow.DumpToEventlog(10, ("AppXManifest:COM.DataFormat.Format.Value ERR=" + e1.Message));
                                }
                                break;
                            default:
                                MainWindow.DumpToEventlog(11, "AppXManifest:COM.DataFormat.Format Unknown element=" + xC.Name);
                                break;
                        }
                        break;
                    case System.Xml.XmlNodeType.Attribute:
                        break;
                }
            }
            return cf;
        }

        /// <summary>
        /// Builds a ComMiscStatus from a MiscStatus element: Default as text, and an AspectList
        /// collected by ParseComAspectLists.
        /// </summary>
        private ComMiscStatus ParseComMiscStatus(XmlReader xC)
        {
            ComMiscStatus cms = new ComMiscStatus();

            while (xC.Read())
            {
                switch (xC.NodeType)
                {
                    case System.Xml.XmlNodeType.Element:
                        switch (xC.Name.ToUpper())
                        {
                            case "MISCSTATUS":
                            case "APPV:MISCSTATUS":
                                break;
                            case "DEFAULT":
                            case "APPV:DEFAULT":
                                try
                                {

                                    cms.Default = xC.ReadElementContentAsString();
                                }
                                catch (Exception e1)
                                {
                                    MainWindow.DumpToEventlog(10, ("AppXManifest:COM.MiscStatus.Default ERR=" + e1.Message));
                                }

                                break;
                            case "ASPECTLIST":
                            case "APPV:ASPECTLIST":
                                try
                                {
                                    List<ComAspect> ca = ParseComAspectLists(xC.ReadSubtree());

                                    // AspectList is created only when aspects were found and is
                                    // appended to afterwards, so repeated AspectList blocks
                                    // combine.
                                    if ((ca.Count > 0) && (cms.AspectList == null))
                                        cms.AspectList = new List<ComAspect>();
                                    foreach (ComAspect a in ca)
                                        cms.AspectList.Add(a);


                                }
                                catch (Exception e1)
                                {
                                    MainWindow.DumpToEventlog(10, ("AppXManifest:COM.X.Class.MiscStatus.AspectList ERR=" + e1.Message));
                                }

                                break;
                            default:
                                MainWindow.DumpToEventlog(11, "AppXManifest:COM.MiscStatus Unknown element=" + xC.Name);
                                break;
                        }
                        break;
                    case System.Xml.XmlNodeType.Attribute:
                        break;
                }
            }
            return cms;
        }

        /// <summary>
        /// Builds the StdFileEditingProtocol part of a ProgId: the Server text and the verbs of a
        /// Verbs block.
        /// </summary>
        private ComStdFileEditingProtocol ParseComStdFileEditingProtocol(XmlReader xC)
        {
            ComStdFileEditingProtocol cs = new ComStdFileEditingProtocol();

            while (xC.Read())
            {
                switch (xC.NodeType)
                {
                    case System.Xml.XmlNodeType.Element:
                        switch (xC.Name.ToUpper())
                        {
                            case "STDFILEEDITINGPROTOCOL":
                            case "APPV:STDFILEEDITINGPROTOCOL":
                                break;
                            case "SERVER":
                            case "APPV:SERVER":
                                try
                                {

                                    cs.server = xC.ReadElementContentAsString();
                                }
                                catch (Exception e1)
                                {
                                    MainWindow.DumpToEventlog(10, ("AppXManifest:COM.ProgId.StdFileEditingProtocol.Server ERR=" + e1.Message));
                                }

                                break;
                            case "VERBS":
                            case "APPV:VERBS":
                                try
                                {
                                    List<ComVerb> vl = ParseComVerbs(xC.ReadSubtree());
                                    // When verblist is still null and the block produced verbs,
                                    // the returned list itself becomes verblist instead of being
                                    // copied. Otherwise each verb is appended. When the block was
                                    // empty, the loop body never runs, so a null verblist is never
                                    // touched.
                                    if ((vl.Count > 0) && (cs.verblist == null))
                                        cs.verblist = vl;
                                    else
                                        foreach (ComVerb v in vl)
                                            cs.verblist.Add(v);

                                }
                                catch (Exception e1)
                                {
                                    MainWindow.DumpToEventlog(10, ("AppXManifest:COM.ProgId.StdFileEditingProtocol.Verbs ERR=" + e1.Message));
                                }

                                break;
                            default:
                                MainWindow.DumpToEventlog(11, "AppXManifest:COM.ProgId.StdFileEditingProtocol Unknown element=" + xC.Name);
                                break;
                        }
                        break;
                    case System.Xml.XmlNodeType.Attribute:
                        break;
                }
            }
            return cs;
        }



        /// <summary>
        /// Collects one ComVerb per Verb element. It serves both a ComClass Verbs block and the
        /// Verbs inside StdFileEditingProtocol, so a change here affects both.
        /// </summary>
        private List<ComVerb> ParseComVerbs(XmlReader xC)
        {

            List<ComVerb> cvl = new List<ComVerb>();
            while (xC.Read())
            {
                System.Xml.XmlNodeType nType = xC.NodeType;
                switch (nType)
                {
                    case System.Xml.XmlNodeType.Element:
                        String name = xC.Name.ToUpper();
                        switch (name)
                        {
                            case "VERBS":
                            case "APPV:VERBS":
                                break;
                            case "VERB":
                            case "APPV:VERB":
                                try
                                {

                                    // Every parsed verb is added, including one whose Index and
                                    // Value could not be read.
                                    ComVerb cv = ParseAComVerb(xC.ReadSubtree());
                                    cvl.Add(cv);
                                }
                                catch (Exception e1)
                                {
                                    MainWindow.DumpToEventlog(10, ("AppXManifest:COM.Verbs.Verb ERR=" + e1.Message));
                                }

                                break;
                            default:
                                MainWindow.DumpToEventlog(11, "AppXManifest:COM.Verbs Unknown element=" + xC.Name);
                                break;
                        }
                        break;
                    case System.Xml.XmlNodeType.Attribute:
                        break;
                }
            }
            return cvl;
        }





        /// <summary>
        /// Builds one ComVerb with its Index and Value texts; absent children leave their fields as
        /// created.
        /// </summary>
        private ComVerb ParseAComVerb(XmlReader xC)
        {

            ComVerb verb = new ComVerb();

            while (xC.Read())
            {
                switch (xC.NodeType)
                {
                    case System.Xml.XmlNodeType.Element:
                        switch (xC.Name.ToUpper())
                        {
                            case "VERB":
                            case "APPV:VERB":
                                break;
                            case "INDEX":
                            case "APPV:INDEX":
                                try
                                {

                                    verb.Index = xC.ReadElementContentAsString();
                                }
                                catch (Exception e1)
                                {
                                    MainWindow.DumpToEventlog(10, ("AppXManifest:COM.Verb.Index ERR=" + e1.Message));
                                }

                                break;
                            case "VALUE":
                            case "APPV:VALUE":
                                try
                                {

                                    verb.Value = xC.ReadElementContentAsString();
                                }
                                catch (Exception e1)
                                {
                                    MainWindow.DumpToEventlog(10, ("AppXManifest:COM.Verb.Value ERR=" + e1.Message));
                                }

                                break;
                            default:
                                MainWindow.DumpToEventlog(11, "AppXManifest:COM.Verb Unknown element=" + xC.Name);
                                break;
                        }
                        break;
                    case System.Xml.XmlNodeType.Attribute:
                        break;
                }
            }
            return verb;
        }

        /// <summary>
        /// Collects one ComAspect per Aspect element of an AspectList block and returns the list,
        /// empty when there are none.
        /// </summary>
        private List<ComAspect> ParseComAspectLists(XmlReader xC)
        {

            List<ComAspect> cal = new List<ComAspect>();

            while (xC.Read())
            {
                System.Xml.XmlNodeType nType = xC.NodeType;
                switch (nType)
                {
                    case System.Xml.XmlNodeType.Element:
                        String name = xC.Name.ToUpper();
                        switch (name)
                        {
                            case "ASPECTLIST":
                            case "APPV:ASPECTLIST":
                                break;
                            case "ASPECT":
                            case "APPV:ASPECT":
                                try
                                {

                                    ComAspect ca = ParseAComAspect(xC.ReadSubtree());
                                    if (ca != null)
                                        cal.Add(ca);
                                }
                                catch (Exception e1)
                                {
                                    MainWindow.DumpToEventlog(10, ("AppXManifest:COM.x.AspectList.Aspect ERR=" + e1.Message));
                                }

                                break;
                            default:
                                MainWindow.DumpToEventlog(11, "AppXManifest:COM.x.AspectList Unknown element=" + xC.Name);
                                break;
                        }
                        break;
                    case System.Xml.XmlNodeType.Attribute:
                        break;
                }
            }
            return cal;
        }



        /// <summary>
        /// Builds one ComAspect holding the AspectValue and OleMisc texts. OleMisc is kept as
        /// written and not decoded into flag values.
        /// </summary>
        private ComAspect ParseAComAspect(XmlReader xC)
        {

            ComAspect co = new ComAspect();


            while (xC.Read())
            {
                switch (xC.NodeType)
                {
                    case System.Xml.XmlNodeType.Element:
                        switch (xC.Name.ToUpper())
                        {
                            case "ASPECT":
                            case "APPV:ASPECT":
                                break;
                            case "ASPECTVALUE":
                            case "APPV:ASPECTVALUE":
                                try
                                {

                                    co.aspectvalue = xC.ReadElementContentAsString();
                                }
                                catch (Exception e1)
                                {
                                    MainWindow.DumpToEventlog(10, ("AppXManifest:COM.x.AspectList.Aspect.AspectValue ERR=" + e1.Message));
                                }

                                break;
                            case "OLEMISC":
                            case "APPV:OLEMISC":
                                try
                                {

                                    co.olemisc = xC.ReadElementContentAsString();
                                }
                                catch (Exception e1)
                                {
                                    MainWindow.DumpToEventlog(10, ("AppXManifest:COM.x.AspectList.Aspect.OleMisc ERR=" + e1.Message));
                                }

                                break;
                            default:
                                MainWindow.DumpToEventlog(11, "AppXManifest:COM.x.AspectList.Aspect Unknown element=" + xC.Name);
                                break;
                        }
                        break;
                    case System.Xml.XmlNodeType.Attribute:
                        break;
                }
            }
            return co;
        }

     


        //20.6
        //extension: appv.appplicationcapabilities
        private void ParseAnApplicationCapabilities(XmlReader xF)
        {
            // Builds one ApplicationCapabilities from an ApplicationCapabilities extension: a
            // Reference with name and path, and a CapabilityGroup holding capability entries. Each
            // of the two is a single field, so a repeated Reference or CapabilityGroup replaces
            // the earlier one. The object is appended to ApplicationCapabilitiesList after the
            // whole subtree has been read.
            ApplicationCapabilities fta = new ApplicationCapabilities();
            while (xF.Read())
            {
                switch (xF.NodeType)
                {
                    case System.Xml.XmlNodeType.Element:
                        switch (xF.Name.ToUpper())
                        {
                            case "EXTENSION":
                            case "APPV:EXTENSION":
                            case "APPLICATIONCAPABILITIES":
                            case "APPV:APPLICATIONCAPABILITIES":
                                break;
                            case "REFERENCE":
                            case "APPV:REFERENCE":
                                try
                                {
                                    // The assignment happens only after the helper returns, so a
                                    // failure inside ParseAnAcReference leaves reference as it
                                    // was.
                                    fta.reference = ParseAnAcReference(xF.ReadSubtree());
                                }
                                catch (Exception e1)
                                {
                                    MainWindow.DumpToEventlog(10, ("AppXManifest:ApplicationCapabilities.Reference ERR=" + e1.Message));
                                }
                                break;
                            case "CAPABILITYGROUP":
                            case "APPV:CAPABILITYGROUP":
                                try
                                {
                                    fta.capabilitygroup = ParseAnACCapabilityGroup(xF.ReadSubtree());
                                }
                                catch (Exception e1)
                                {
                                    MainWindow.DumpToEventlog(10, ("AppXManifest:ApplicationCapabilities.CapabilityGroup ERR=" + e1.Message));
                                }
                                break;
                            default:
                                MainWindow.DumpToEventlog(11, "AppXManifest:ApplicationCapabilities Unknown element=" + xF.Name);
                                break;
                        }
                        break;
                    case System.Xml.XmlNodeType.Attribute:
                        break;
                }
            }
            // Appended even if both parts failed, as with the other one-entry-per-Extension
            // parsers.
            manifest.extensions.ApplicationCapabilitiesList.Add(fta);
        }
        /// <summary>
        /// Builds the Reference part of application capabilities from its Name and Path texts.
        /// </summary>
        private ApplicationCabilitiesReference ParseAnAcReference(XmlReader xA)
        {
            ApplicationCabilitiesReference acRef = new ApplicationCabilitiesReference();
            while (xA.Read())
            {
                switch (xA.NodeType)
                {
                    case System.Xml.XmlNodeType.Element:
                        switch (xA.Name.ToUpper())
                        {

                            case "REFERENCE":
                            case "APPV:REFERENCE":
                                break;
                            case "NAME":
                            case "APPV:NAME":
                                try
                                {
                                    acRef.name = xA.ReadElementContentAsString();
                                }
                                catch (Exception e1)
                                {
                                    MainWindow.DumpToEventlog(10, ("AppXManifest:ApplicationCapabilities.Reference.Name ERR=" + e1.Message));
                                }
                                break;
                            case "PATH":
                            case "APPV:PATH":
                                try
                                {
                                    acRef.path = xA.ReadElementContentAsString();
                                }
                                catch (Exception e1)
                                {
                                    MainWindow.DumpToEventlog(10, ("AppXManifest:ApplicationCapabilities.Reference.path ERR=" + e1.Message));
                                }
                                break;
                            default:
                                MainWindow.DumpToEventlog(11, "AppXManifest:ApplicationCapabilities.Reference Unknown element=" + xA.Name);
                                break;
                        }
                        break;
                    case System.Xml.XmlNodeType.Attribute:
                        break;
                }
            }
            return acRef;
        }
        /// <summary>
        /// Builds a group holding one ApplicationCapability per Capabilities element, appended to
        /// capabilitieslist in document order.
        /// </summary>
        private ApplicationCapabilitiesGroup ParseAnACCapabilityGroup(XmlReader xA)
        {
            ApplicationCapabilitiesGroup acGrp = new ApplicationCapabilitiesGroup();
            while (xA.Read())
            {
                System.Xml.XmlNodeType nType = xA.NodeType;
                switch (nType)
                {
                    case System.Xml.XmlNodeType.Element:
                        String name = xA.Name.ToUpper();
                        switch (name)
                        {
                            case "CAPABILITYGROUP":
                            case "APPV:CAPABILITYGROUP":
                                break;
                            case "CAPABILITIES":
                            case "APPV:CAPABILITIES":
                                try
                                {
                                    // A nested sub-reader consumes the Capabilities element, so
                                    // its association lists are read there and never reach this
                                    // switch.
                                    ApplicationCapability c = ParseAnACCapabilities(xA.ReadSubtree());
                                    acGrp.capabilitieslist.Add(c);
                                }
                                catch (Exception e1)
                                {
                                    MainWindow.DumpToEventlog(10, ("AppXManifest:ApplicationCapabilities.Capabilities.Name ERR=" + e1.Message));
                                }
                                break;
                            default:
                                MainWindow.DumpToEventlog(11, "AppXManifest:ApplicationCapabilities Unknown element=" + xA.Name);
                                break;
                        }
                        break;
                    case System.Xml.XmlNodeType.Attribute:
                        break;
                }
            }
            return acGrp;
        }
        /// <summary>
        /// Builds one ApplicationCapability: Name, Description and EmailSoftwareClient as text,
        /// plus file, MIME and URL associations appended to FileAssociationList,
        /// MimeAssociationList and UrlAssociationList.
        /// </summary>
        private ApplicationCapability ParseAnACCapabilities(XmlReader xA)
        {
            ApplicationCapability acC = new ApplicationCapability();
            while (xA.Read())
            {
                switch (xA.NodeType)
                {
                    case System.Xml.XmlNodeType.Element:
                        switch (xA.Name.ToUpper())
                        {

                            case "CAPABILITIES":
                            case "APPV:CAPABILITIES":
                                break;
                            case "NAME":
                            case "APPV:NAME":
                                try
                                {
                                    acC.name = xA.ReadElementContentAsString();
                                }
                                catch (Exception e1)
                                {
                                    MainWindow.DumpToEventlog(10, ("AppXManifest:ApplicationCapabilities.Capabilities.Name ERR=" + e1.Message));
                                }
                                break;
                            case "DESCRIPTION":
                            case "APPV:DESCRIPTION":
                                try
                                {
                                    acC.descrption = xA.ReadElementContentAsString();
                                }
                                catch (Exception e1)
                                {
                                    MainWindow.DumpToEventlog(10, ("AppXManifest:ApplicationCapabilities.Capabilities.Description ERR=" + e1.Message));
                                }
                                break;
                            case "EMAILSOFTWARECLIENT":
                            case "APPV:EMAILSOFTWARECLIENT":
                                try
                                {
                                    acC.emailsoftwareclient = xA.ReadElementContentAsString();
                                }
                                catch (Exception e1)
                                {
                                    MainWindow.DumpToEventlog(10, ("AppXManifest:ApplicationCapabilities.Capabilities.EmailSoftwareClient ERR=" + e1.Message));
                                }
                                break;
                            case "FILEASSOCIATIONLIST":
                            case "APPV:FILEASSOCIATIONLIST":
                                try
                                {
                                    // Entries are appended, so two FileAssociationList blocks in
                                    // one capability combine.
                                    foreach (ACFileAssociation fa in ParseACFileAssociationList(xA.ReadSubtree()))
                                    {
                                        acC.FileAssociationList.Add(fa);
                                    }
                                }
                                catch (Exception e1)
                                {
                                    MainWindow.DumpToEventlog(10, ("AppXManifest:ApplicationCapabilities.Capabilities.FileAssociationList ERR=" + e1.Message));
                                }
                                break;
                            case "MIMEASSOCIATIONLIST":
                            case "APPV:MIMEASSOCIATIONLIST":
                                try
                                {
                                    foreach (ACMimeAssociation fa in ParseACMimeAssociationList(xA.ReadSubtree()))
                                    {
                                        acC.MimeAssociationList.Add(fa);
                                    }
                                }
                                catch (Exception e1)
                                {
                                    MainWindow.DumpToEventlog(10, ("AppXManifest:ApplicationCapabilities.Capabilities.MimeAssociationList ERR=" + e1.Message));
                                }
                                break;
                            case "URLASSOCIATIONLIST":
                            case "APPV:URLASSOCIATIONLIST":
                                try
                                {
                                    foreach (ACUrlAssociation fa in ParseACUrlAssociationList(xA.ReadSubtree()))
                                    {
                                        acC.UrlAssociationList.Add(fa);
                                    }
                                }
                                catch (Exception e1)
                                {
                                    MainWindow.DumpToEventlog(10, ("AppXManifest:ApplicationCapabilities.Capabilities.UrlAssociationList ERR=" + e1.Message));
                                }
                                break;
                            default:
                                MainWindow.DumpToEventlog(11, "AppXManifest:ApplicationCapabilities.Capabilities Unknown element=" + xA.Name);
                                break;
                        }
                        break;
                    case System.Xml.XmlNodeType.Attribute:
                        break;
                }
            }
            return acC;
        }
        /// <summary>
        /// Collects one ACFileAssociation per FileAssociation element, in document order.
        /// </summary>
        private List<ACFileAssociation> ParseACFileAssociationList(XmlReader xA)
        {
            List<ACFileAssociation> acList = new List<ACFileAssociation>();
            while (xA.Read())
            {
                System.Xml.XmlNodeType nType = xA.NodeType;
                switch (nType)
                {
                    case System.Xml.XmlNodeType.Element:
                        String name = xA.Name.ToUpper();
                        switch (name)
                        {
                            case "FILEASSOCIATIONLIST":
                            case "APPV:FILEASSOCIATIONLIST":
                                break;
                            case "FILEASSOCIATION":
                            case "APPV:FILEASSOCIATION":
                                try
                                {
                                    ACFileAssociation ac = new ACFileAssociation();
                                    // The helper consumes the FileAssociation element, so its
                                    // Extension and ProgId children are read only there.
                                    ac = ParseACFileAssociation(xA.ReadSubtree());
                                    if (ac != null)
                                    {
                                        acList.Add(ac);
                                    }
                                }
                                catch (Exception e1)
                                {
                                    MainWindow.DumpToEventlog(10, ("AppXManifest:ApplicationCapabilities.FileAssociation ERR=" + e1.Message));
                                }
                                break;
                            default:
                                MainWindow.DumpToEventlog(11, "AppXManifest:ApplicationCapabilities.FileAssociations Unknown element=" + xA.Name);
                                break;
                        }
                        break;
                    case System.Xml.XmlNodeType.Attribute:
                        break;
                }
            }
            return acList;
        }
        /// <summary>
        /// Builds one file association from its Extension and ProgId texts. Worked example:
        /// Extension ".txt" with ProgId "Tool.Document" gives extension ".txt" and progid
        /// "Tool.Document".
        /// </summary>
        private ACFileAssociation ParseACFileAssociation(XmlReader xA)
        {
            ACFileAssociation acList = new ACFileAssociation();
            while (xA.Read())
            {
                switch (xA.NodeType)
                {
                    case System.Xml.XmlNodeType.Element:
                        switch (xA.Name.ToUpper())
                        {
                            case "FILEASSOCIATION":
                            case "APPV:FILEASSOCIATION":
                              break;
                            // Inside FileAssociation, EXTENSION names the file extension text, not
                            // the Extension wrapper that the extension parsers pass through.
                            case "EXTENSION":
                            case "APPV:EXTENSION":
                                try
                                {
                                    acList.extension = xA.ReadElementContentAsString();
                                }
                                catch (Exception e1)
                                {
                                    MainWindow.DumpToEventlog(10, ("AppXManifest:ApplicationCapabilities.FileAssociation.Extension ERR=" + e1.Message));
                                }
                                break;
                            case "PROGID":
                            case "APPV:PROGID":
                                try
                                {
                                    acList.progid = xA.ReadElementContentAsString();
                                }
                                catch (Exception e1)
                                {
                                    MainWindow.DumpToEventlog(10, ("AppXManifest:ApplicationCapabilities.FileAssociation.Progid ERR=" + e1.Message));
                                }
                                break;
                            default:
                                MainWindow.DumpToEventlog(11, "AppXManifest:ApplicationCapabilities.FileAssociation Unknown element=" + xA.Name);
                                break;
                        }
                        break;
                    case System.Xml.XmlNodeType.Attribute:
                        break;
                }
            }
            return acList;
        }
        /// <summary>
        /// Collects one ACMimeAssociation per MimeAssociation element, in document order.
        /// </summary>
        private List<ACMimeAssociation> ParseACMimeAssociationList(XmlReader xA)
        {
            List<ACMimeAssociation> acList = new List<ACMimeAssociation>();
            while (xA.Read())
            {
                System.Xml.XmlNodeType nType = xA.NodeType;
                switch (nType)
                {
                    case System.Xml.XmlNodeType.Element:
                        String name = xA.Name.ToUpper();
                        switch (name)
                        {
                            case "MIMEASSOCIATIONLIST":
                            case "APPV:MIMEASSOCIATIONLIST":
                                break;
                            case "MIMEASSOCIATION":
                            case "APPV:MIMEASSOCIATION":
                                try
                                {
                                    ACMimeAssociation ac = new ACMimeAssociation();
                                    ac = ParseACMimeAssociation(xA.ReadSubtree());
                                    if (ac != null)
                                    {
                                        acList.Add(ac);
                                    }
                                }
                                catch (Exception e1)
                                {
                                    MainWindow.DumpToEventlog(10, ("AppXManifest:ApplicationCapabilities.MimeAssociation ERR=" + e1.Message));
                                }
                                break;
                            default:
                                MainWindow.DumpToEventlog(11, "AppXManifest:ApplicationCapabilities.MimeAssociations Unknown element=" + xA.Name);
                                break;
                        }
                        break;
                    case System.Xml.XmlNodeType.Attribute:
                        break;
                }
            }
            return acList;
        }
        /// <summary>
        /// Builds one MIME association from its Type and ProgId texts.
        /// </summary>
        private ACMimeAssociation ParseACMimeAssociation(XmlReader xA)
        {
            ACMimeAssociation acList = new ACMimeAssociation();
            while (xA.Read())
            {
                switch (xA.NodeType)
                {
                    case System.Xml.XmlNodeType.Element:
                        switch (xA.Name.ToUpper())
                        {
                            case "MIMEASSOCIATION":
                            case "APPV:MIMEASSOCIATION":
                                break;
                            case "TYPE":
                            case "APPV:TYPE":
                                try
                                {
                                    acList.type = xA.ReadElementContentAsString();
                                }
                                catch (Exception e1)
                                {
                                    MainWindow.DumpToEventlog(10, ("AppXManifest:ApplicationCapabilities.MimeAssociation.Type ERR=" + e1.Message));
                                }
                                break;
                            case "PROGID":
                            case "APPV:PROGID":
                                try
                                {
                                    acList.progid = xA.ReadElementContentAsString();
                                }
                                catch (Exception e1)
                                {
                                    MainWindow.DumpToEventlog(10, ("AppXManifest:ApplicationCapabilities.MimeAssociation.Progid ERR=" + e1.Message));
                                }
                                break;
                            default:
                                MainWindow.DumpToEventlog(11, "AppXManifest:ApplicationCapabilities.MimeAssociation Unknown element=" + xA.Name);
                                break;
                        }
                        break;
                    case System.Xml.XmlNodeType.Attribute:
                        break;
                }
            }
            return acList;
        }
        /// <summary>
        /// Collects one ACUrlAssociation per UrlAssociation element, in document order.
        /// </summary>
        private List<ACUrlAssociation> ParseACUrlAssociationList(XmlReader xA)
        {
            List<ACUrlAssociation> acList = new List<ACUrlAssociation>();
            while (xA.Read())
            {
                System.Xml.XmlNodeType nType = xA.NodeType;
                switch (nType)
                {
                    case System.Xml.XmlNodeType.Element:
                        String name = xA.Name.ToUpper();
                        switch (name)
                        {
                            case "URLASSOCIATIONLIST":
                            case "APPV:URLASSOCIATIONLIST":
                                break;
                            case "URLASSOCIATION":
                            case "APPV:URLASSOCIATION":
                                try
                                {
                                    ACUrlAssociation ac = new ACUrlAssociation();
                                    ac = ParseACUrlAssociation(xA.ReadSubtree());
                                    if (ac != null)
                                    {
                                        acList.Add(ac);
                                    }
                                }
                                catch (Exception e1)
                                {
                                    MainWindow.DumpToEventlog(10, ("AppXManifest:ApplicationCapabilities.UrlAssociation ERR=" + e1.Message));
                                }
                                break;
                            default:
                                MainWindow.DumpToEventlog(11, "AppXManifest:ApplicationCapabilities.UrlAssociations Unknown element=" + xA.Name);
                                break;
                        }
                        break;
                    case System.Xml.XmlNodeType.Attribute:
                        break;
                }
            }
            return acList;
        }
        /// <summary>
        /// Builds one URL association. The Type element's text is stored in scheme, so the field
        /// name differs from the element name.
        /// </summary>
        private ACUrlAssociation ParseACUrlAssociation(XmlReader xA)
        {
            ACUrlAssociation acList = new ACUrlAssociation();
            while (xA.Read())
            {
                switch (xA.NodeType)
                {
                    case System.Xml.XmlNodeType.Element:
                        switch (xA.Name.ToUpper())
                        {
                            case "URLASSOCIATION":
                            case "APPV:URLASSOCIATION":
                                break;
                            case "TYPE":
                            case "APPV:TYPE":
                                try
                                {
                                    // Worked example: Type "ftp" with ProgId "Tool.Url" gives
                                    // scheme "ftp" and progid "Tool.Url".
                                    acList.scheme = xA.ReadElementContentAsString();
                                }
                                catch (Exception e1)
                                {
                                    MainWindow.DumpToEventlog(10, ("AppXManifest:ApplicationCapabilities.UrlAssociation.Scheme ERR=" + e1.Message));
                                }
                                break;
                            case "PROGID":
                            case "APPV:PROGID":
                                try
                                {
                                    acList.progid = xA.ReadElementContentAsString();
                                }
                                catch (Exception e1)
                                {
                                    MainWindow.DumpToEventlog(10, ("AppXManifest:ApplicationCapabilities.UrlAssociation.Progid ERR=" + e1.Message));
                                }
                                break;
                            default:
                                MainWindow.DumpToEventlog(11, "AppXManifest:ApplicationCapabilities.UrlAssociation Unknown element=" + xA.Name);
                                break;
                        }
                        break;
                    case System.Xml.XmlNodeType.Attribute:
                        break;
                }
            }
            return acList;
        }


        // 1.5
        private void ParseAnFileTypeAssociation(XmlReader xF)
        {
            // Builds one FileTypeAssociation from a FileTypeAssociation extension. The
            // FileExtension and ProgId blocks are parsed by helpers that write straight into fta,
            // so a failure part-way through one of them keeps the fields read before it. The entry
            // is appended to FileTypeAssociationList once the subtree has been read.
            FileTypeAssociation fta = new FileTypeAssociation();
            while (xF.Read())
            {
                switch (xF.NodeType)
                {
                    case System.Xml.XmlNodeType.Element:
                        switch (xF.Name.ToUpper())
                        {
                            case "EXTENSION":
                            case "APPV:EXTENSION":
                            case "FILETYPEASSOCIATION":
                            case "APPV:FILETYPEASSOCIATION":
                                break;
                            case "FILEEXTENSION":
                            case "APPV:FILEEXTENSION":
                                try
                                {
                                    // fta is passed in rather than a new object returned, so a
                                    // repeated FileExtension block writes into the same fields and
                                    // overwrites them.
                                    ParseAnFtaExtension(xF.ReadSubtree(), fta);
                                }
                                catch (Exception e1)
                                {
                                    MainWindow.DumpToEventlog(10, ("AppXManifest:FileTypeAssociation.FileExtension ERR=" + e1.Message));
                                }
                                break;
                            case "PROGID":
                            case "APPV:PROGID":
                                try
                                {
                                    ParseAnFtaProgId(xF.ReadSubtree(), fta);
                                }
                                catch (Exception e1)
                                {
                                    MainWindow.DumpToEventlog(10, ("AppXManifest:FileTypeAssociation.ProgId ERR=" + e1.Message));
                                }
                                break;
                            default:
                                MainWindow.DumpToEventlog(11, "AppXManifest:FileTypeAssociations Unknown element=" + xF.Name);
                                break;
                        }
                        break;
                    case System.Xml.XmlNodeType.Attribute:
                        break;
                }
            }
            // Appended even if both blocks failed.
            manifest.extensions.FileTypeAssociationList.Add(fta);
        }
        /// <summary>
        /// Fills fta.fileextension from a FileExtension block: the MimeAssociation attribute, Name,
        /// ProgId, ContentType, PerceivedType, the preview handler's ClassId, OpenWithProgIds and
        /// the two ShellNew variants. Containers that are not consumed, such as PreviewHandler, let
        /// their children reach this same switch.
        /// </summary>
        private void ParseAnFtaExtension(XmlReader xF, FileTypeAssociation fta)
        {
            while (xF.Read())
            {
                System.Xml.XmlNodeType nType = xF.NodeType;
                switch (nType)
                {
                    case System.Xml.XmlNodeType.Element:
                        String name = xF.Name.ToUpper();
                        switch (name)
                        {
                            case "FILEEXTENSION":
                            case "APPV:FILEEXTENSION":
                            // Read from the FileExtension element when the sub-reader's first Read
                            // lands on it. GetAttribute gives null when the attribute is absent,
                            // which overwrites any earlier value.
                            fta.fileextension.mimeassociation = xF.GetAttribute("MimeAssociation");
                            break;
                            case "PREVIEWHANDLER":
                            case "APPV:PREVIEWHANDLER":
                                //nothing to do here!
                                break;
                            case "NAME":
                            case "APPV:NAME":
                                try
                                {
                                    fta.fileextension.name = xF.ReadElementContentAsString();
                                }
                                catch (Exception e1)
                                {
                                    MainWindow.DumpToEventlog(10, ("AppXManifest:FileTypeAssociation.Ext.Name ERR=" + e1.Message));
                                }
                                break;
                            case "PROGID":
                            case "APPV:PROGID":
                                try
                                {
                                    // Stored in the field named progrid.
                                    fta.fileextension.progrid = xF.ReadElementContentAsString();
                                }
                                catch (Exception e1)
                                {
                                    MainWindow.DumpToEventlog(10, ("AppXManifest:FileTypeAssociation.Ext.ProgId ERR=" + e1.Message));
                                }
                                break;
                            case "CONTENTTYPE":
                            case "APPV:CONTENTTYPE":
                                try
                                {
                                    fta.fileextension.contenttype = xF.ReadElementContentAsString();
                                }
                                catch (Exception e1)
                                {
                                    MainWindow.DumpToEventlog(10, ("AppXManifest:FileTypeAssociation.Ext.ContentType ERR=" + e1.Message));
                                }
                                break;
                            case "PERCEIVEDTYPE":
                            case "APPV:PERCEIVEDTYPE":
                                try
                                {
                                    fta.fileextension.perceivedtype = xF.ReadElementContentAsString();
                                }
                                catch (Exception e1)
                                {
                                    MainWindow.DumpToEventlog(10, "AppXManifest:FileTypeAssociation.Ext.PerceivedType ERR=" + e1.Message);
                                }
                                break;
                            case "CLASSID":
                            case "APPV:CLASSID":
                                try
                                {
                                    // ClassId is a child of PreviewHandler. That case does not
                                    // consume its element, so the child arrives here on the next
                                    // Read and is stored on previewHandler. Any ClassId in the
                                    // FileExtension subtree outside a consumed block ends up in
                                    // this field.
                                    fta.fileextension.previewHandler.classid =  xF.ReadElementContentAsString();
                                }
                                catch (Exception e1)
                                {
                                    MainWindow.DumpToEventlog(10, "AppXManifest:FileTypeAssociation.Ext.PreviewHandler.ClassId ERR=" + e1.Message);
                                }
                                break;
                            case "OPENWITHPROGIDS":
                            case "APPV:OPENWITHPROGIDS":
                                try
                                {
                                    // Replaced by a freshly built object, so a second
                                    // OpenWithProgIds block discards the first.
                                    fta.fileextension.openwithProgId = ParseOpenWithProgId(xF.ReadSubtree());
                                }
                                catch (Exception e1)
                                {
                                    MainWindow.DumpToEventlog(10, ("AppXManifest:FileTypeAssociation.Ext.OpenWithProgId ERR=" + e1.Message));
                                }
                                break;
                            case "SHELLNEW":
                            case "APPV:SHELLNEW":
                                try
                                {
                                    ShellNewFtaStyle ft = new ShellNewFtaStyle();
                                    // The element's text is kept as NullFile. A failure is dropped
                                    // by the empty catch, and fta.shellnew keeps its earlier
                                    // value.
                                    ft.NullFile = xF.ReadElementContentAsString();
                                    fta.shellnew = ft;
                                }
                                catch { }
                                break;
                            case "PROGIDSHELLNEW":
                            case "APPV:PROGIDSHELLNEW":
                                // why is 7zip an xml node and then setas the value?
                                try
                                {
                                    ProgIdShellNewFtaStyle ft = new ProgIdShellNewFtaStyle();
                                    // Handled like ShellNew, but stored in progidshellnew.
                                    ft.NullFile =  xF.ReadElementContentAsString();
                                    fta.progidshellnew = ft;
                                }
                                catch { }
                                break;
                            default:
                                MainWindow.DumpToEventlog(11, "AppXManifest:FileTypeAssociation.FileExtension Unknown element=" + xF.Name);
                                break;
                        }
                        break;
                    case System.Xml.XmlNodeType.Attribute:
                        if (xF.Name.ToUpper() == "MIMEASSOCIATION")
                        {
                            try
                            {
                                fta.fileextension.mimeassociation = xF.GetAttribute("MimeAssociation");
                            }
                            catch { }
                        }
                        else
                        {
                            MainWindow.DumpToEventlog(11, "AppXManifest:FileTypeAssociation.FileExtension Unknown attribute=" + xF.Name);
                        }
                        break;
                }
            }
        }
        /// <summary>
        /// Fills fta.progid from a ProgId block. Description, icon, flags, friendly name,
        /// AppUserModelID, info tip, browser flags and current-version ProgId are kept as text, and
        /// ShellCommands is parsed as a nested structure by ParseShellCommandsFtaStyle.
        /// </summary>
        private void ParseAnFtaProgId(XmlReader xF, FileTypeAssociation fta)
        {
            while (xF.Read())
            {
                switch (xF.NodeType)
                {
                    case System.Xml.XmlNodeType.Element:
                        switch (xF.Name.ToUpper())
                        {
                            case "PROGID":
                            case "APPV:PROGID":
                                break;
                            case "NAME":
                            case "APPV:NAME":
                                try
                                {
                                    fta.progid.name = xF.ReadElementContentAsString();
                                }
                                catch (Exception e1)
                                {
                                    MainWindow.DumpToEventlog(10, ("AppXManifest:FileTypeAssociation.ProgId.Name ERR=" + e1.Message));
                                }
                                break;
                            case "DESCRIPTION":
                            case "APPV:DESCRIPTION":
                                try
                                {
                                    fta.progid.description = xF.ReadElementContentAsString();
                                }
                                catch (Exception e1)
                                {
                                    MainWindow.DumpToEventlog(10, ("AppXManifest:FileTypeAssociation.ProgId.Description ERR=" + e1.Message));
                                }
                                break;
                            case "DEFAULTICON":
                            case "APPV:DEFAULTICON":
                                try
                                {
                                    fta.progid.defaulticon = xF.ReadElementContentAsString();
                                }
                                catch (Exception e1)
                                {
                                    MainWindow.DumpToEventlog(10, ("AppXManifest:FileTypeAssociation.ProgId.DefaultIcon ERR=" + e1.Message));
                                }
                                break;
                            case "SHELLCOMMANDS":
                            case "APPV:SHELLCOMMANDS":
                                try
                                {
                                    // The shell commands holder is replaced on each ShellCommands
                                    // block, not merged.
                                    fta.progid.shellcommandsHolder = ParseShellCommandsFtaStyle(xF.ReadSubtree());
                                }
                                catch (Exception e1)
                                {
                                    MainWindow.DumpToEventlog(10, ("AppXManifest:FileTypeAssociation.ProgId.ShellCommands ERR=" + e1.Message));
                                }
                                break;
                            case "EDITFLAGS":
                            case "APPV:EDITFLAGS":
                                try
                                {
                                    fta.progid.editflags = xF.ReadElementContentAsString();
                                }
                                catch (Exception e1)
                                {
                                    MainWindow.DumpToEventlog(10, ("AppXManifest:FileTypeAssociation.ProgId.EditFlags ERR=" + e1.Message));
                                }
                                break;
                            case "FRIENDLYTYPENAME":
                            case "APPV:FRIENDLYTYPENAME":
                                try
                                {
                                    fta.progid.friendlytypename = xF.ReadElementContentAsString();
                                }
                                catch (Exception e1)
                                {
                                    MainWindow.DumpToEventlog(10, ("AppXManifest:FileTypeAssociation.ProgId.FriendlyTypeName ERR=" + e1.Message));
                                }
                                break;
                            case "CURRENTVERSIONPROGID":
                            case "APPV:CURRENTVERSIONPROGID":
                                try
                                {
                                    fta.progid.currentversionprogid = xF.ReadElementContentAsString();
                                }
                                catch (Exception e1)
                                {
                                    MainWindow.DumpToEventlog(10, "AppXManifest:FileTypeAssociation.ProgId.CurrentVersionProgID ERR=" + e1.Message);
                                }
                                break;
                            case "APPUSERMODELID":
                            case "APPV:APPUSERMODELID":
                                try
                                {
                                    fta.progid.appusermodelid = xF.ReadElementContentAsString();
                                }
                                catch (Exception e1)
                                {
                                    MainWindow.DumpToEventlog(10, ("AppXManifest:FileTypeAssociation.ProgId.AppUserModelId ERR=" + e1.Message));
                                }
                                break;
                            case "INFOTIP":
                            case "APPV:INFOTIP":
                                try
                                {
                                    fta.progid.infotip = xF.ReadElementContentAsString();;
                                }
                                catch (Exception e1)
                                {
                                    MainWindow.DumpToEventlog(10, ("AppXManifest:FileTypeAssociation.ProgId.InfoTip ERR=" + e1.Message));
                                }
                                break;
                            case "BROWSERFLAGS":
                            case "APPV:BROWSERFLAGS":
                                try
                                {
                                    fta.progid.browserflags = xF.ReadElementContentAsString();
                                }
                                catch (Exception e1)
                                {
                                    MainWindow.DumpToEventlog(10, ("AppXManifest:FileTypeAssociation.ProgId.BrowserFlags ERR=" + e1.Message));
                                }
                                break;
                            default:
                                MainWindow.DumpToEventlog(11, "AppXManifest:FileTypeAssociation.ProgId Unknown element=" + xF.Name);
                                break;
                        }
                        break;
                    case System.Xml.XmlNodeType.Attribute:
                        break;
                }
            }
        }
        /// <summary>
        /// Builds the OpenWithProgIds part of a file extension. There is a single progid field, so
        /// with several ProgId children each overwrites the previous one and only the last is kept.
        /// Worked example: ProgIds "A.1" then "B.1" leave progid "B.1".
        /// </summary>
        private FileTypeAssociation.OpenWithProgId ParseOpenWithProgId(XmlReader xF)
        {
            FileTypeAssociation.OpenWithProgId openwith = new FileTypeAssociation.OpenWithProgId();
            while (xF.Read())
            {
                System.Xml.XmlNodeType nType = xF.NodeType;
                switch (nType)
                {
                    case System.Xml.XmlNodeType.Element:
                        String name = xF.Name.ToUpper();
                        switch (name)
                        {
                            case "OPENWITHPROGIDS":
                            case "APPV:OPENWITHPROGIDS":
                                break;
                            case "PROGID":
                            case "APPV:PROGID":
                                try
                                {
                                    openwith.progid = xF.ReadElementContentAsString();
                                }
                                catch (Exception e1)
                                {
                                    MainWindow.DumpToEventlog(10, ("AppXManifest:FileTypeAssociation.Ext.OpenWithProgId.ProgId ERR=" + e1.Message));
                                }
                                break;
                            default:
                                MainWindow.DumpToEventlog(11, "AppXManifest:FileTypeAssociation.Ext.OpenWithProgId Unknown element=" + xF.Name);
                                break;
                        }
                        break;
                    case System.Xml.XmlNodeType.Attribute:
                        break;
                }
            }
            return openwith;
        }


        //1.5
        //extenion: appv.urlprotocol
        private void ParseAnUrlProtocol(XmlReader xU)
        {
            // Builds one UrlProtocol from a UrlProtocol extension: the protocol Name, and an
            // ApplicationUrlProtocol block filled in place by ParseAnApplicationUrlProtocol. The
            // entry is appended to UrlProtocolList after the subtree has been read.
            UrlProtocol urlp = new UrlProtocol();
            while (xU.Read())
            {
                switch (xU.NodeType)
                {
                    case System.Xml.XmlNodeType.Element:
                        switch (xU.Name.ToUpper())
                        {
                            case "EXTENSION":
                            case "APPV:EXTENSION":
                            case "URLPROTOCOL":
                            case "APPV:URLPROTOCOL":
                                break;
                            case "NAME":
                            case "APPV:NAME":
                                try
                                {
                                    urlp.name = xU.ReadElementContentAsString();
                                }
                                catch (Exception e1)
                                {
                                    MainWindow.DumpToEventlog(10, ("AppXManifest:UrlProtocol.Name ERR=" + e1.Message));
                                }
                                break;
                            case "APPLICATIONURLPROTOCOL":
                            case "APPV:APPLICATIONURLPROTOCOL":
                                try
                                {
                                    // The helper writes into urlp directly, so values read before
                                    // a failure inside it are kept.
                                    ParseAnApplicationUrlProtocol(xU.ReadSubtree(), urlp);
                                }
                                catch (Exception e1)
                                {
                                    MainWindow.DumpToEventlog(10, ("AppXManifest:UrlProtocol.ApplicationUrlProtocol ERR=" + e1.Message));
                                }
                                break;
                            default:
                                MainWindow.DumpToEventlog(11, "AppXManifest:UrlProtocols Unknown element=" + xU.Name);
                                break;
                        }
                        break;
                    case System.Xml.XmlNodeType.Attribute:
                        break;
                }
            }
            manifest.extensions.UrlProtocolList.Add(urlp);
        }
        /// <summary>
        /// Fills urlp.applicationurlprotocol with description, icon, friendly name, edit flags,
        /// shell folder and source filter as text. Shell commands go through
        /// ParseShellCommandsFtaStyle, the same parser used for file type ProgIds.
        /// </summary>
        private void ParseAnApplicationUrlProtocol(XmlReader xU, UrlProtocol urlp)
        {
            while (xU.Read())
            {
                switch (xU.NodeType)
                {
                    case System.Xml.XmlNodeType.Element:
                        switch (xU.Name.ToUpper())
                        {
                            case "APPLICATIONURLPROTOCOL":
                            case "APPV:APPLICATIONURLPROTOCOL":
                                break;
                            case "DESCRIPTION":
                            case "APPV:DESCRIPTION":
                                try
                                {
                                    urlp.applicationurlprotocol.description = xU.ReadElementContentAsString();
                                }
                                catch (Exception e1)
                                {
                                    MainWindow.DumpToEventlog(10, ("AppXManifest:UrlProtocol.ApplicationUrlProtocol.Description ERR=" + e1.Message));
                                }
                                break;
                            case "DEFAULTICON":
                            case "APPV:DEFAULTICON":
                                try
                                {
                                    urlp.applicationurlprotocol.defaulticon = xU.ReadElementContentAsString();
                                }
                                catch (Exception e1)
                                {
                                    MainWindow.DumpToEventlog(10, ("AppXManifest:UrlProtocol.ApplicationUrlProtocol.DefaultIcon ERR=" + e1.Message));
                                }
                                break;
                            case "FRIENDLYTYPENAME":
                            case "APPV:FRIENDLYTYPENAME":
                                try
                                {
                                    urlp.applicationurlprotocol.friendlytypename = xU.ReadElementContentAsString();
                                }
                                catch (Exception e1)
                                {
                                    MainWindow.DumpToEventlog(10, ("AppXManifest:UrlProtocol.ApplicationUrlProtocol.FriendlyTypeName ERR=" + e1.Message));
                                }
                                break;
                            case "EDITFLAGS":
                            case "APPV:EDITFLAGS":
                                try
                                {
                                    urlp.applicationurlprotocol.editflags = xU.ReadElementContentAsString();
                                }
                                catch (Exception e1)
                                {
                                    MainWindow.DumpToEventlog(10, "AppXManifest:UrlProtocol.ApplicationUrlProtocol.EditFlags ERR=" + e1.Message);
                                }
                                break;
                            case "SHELLCOMMANDS":
                            case "APPV:SHELLCOMMANDS":
                                try
                                {
                                    urlp.applicationurlprotocol.shellcommandsHolder = ParseShellCommandsFtaStyle(xU.ReadSubtree());
                                }
                                catch (Exception e1)
                                {
                                    MainWindow.DumpToEventlog(10, ("AppXManifest:UrlProtocol.ApplicationUrlProtocol.ShellCommands ERR=" + e1.Message));
                                }
                                break;
                            case "SHELLFOLDER":
                            case "APPV:SHELLFOLDER":
                                try
                                {
                                    urlp.applicationurlprotocol.shellfolder = xU.ReadElementContentAsString();
                                }
                                catch (Exception e1)
                                {
                                    MainWindow.DumpToEventlog(10, ("AppXManifest:UrlProtocol.ApplicationUrlProtocol.ShellFolder ERR=" + e1.Message));
                                }
                                break;
                            case "SOURCEFILTER":
                            case "APPV:SOURCEFILTER":
                                try
                                {
                                    urlp.applicationurlprotocol.sourcefilter = xU.ReadElementContentAsString();
                                }
                                catch (Exception e1)
                                {
                                    MainWindow.DumpToEventlog(10, ("AppXManifest:UrlProtocol.ApplicationUrlProtocol.SourceFiter ERR=" + e1.Message));
                                }
                                break;
                            default:
                                MainWindow.DumpToEventlog(11, "AppXManifest:UrlProtocol.ApplicationUrlProtocol Unknown element=" + xU.Name);
                                break;
                        }
                        break;
                    case System.Xml.XmlNodeType.Attribute:
                        break;
                }
            }
        }

        //1.5
        //extension: appv.softwareclient
        private void ParseASoftwareClient(XmlReader xS)
        {
            // Builds one SoftwareClient from a SoftwareClient extension, with optional Email and
            // Browser parts; each part is replaced wholesale if it appears again. The entry is
            // appended to SoftwareClientList after the subtree has been read, even if both parts
            // failed.
            SoftwareClient sc = new SoftwareClient();
            while (xS.Read())
            {
                switch (xS.NodeType)
                {
                    case System.Xml.XmlNodeType.Element:
                        switch (xS.Name.ToUpper())
                        {
                            case "EXTENSION":
                            case "APPV:EXTENSION":
                            // Extension, SoftwareClients and SoftwareClient are all pass-through
                            // wrappers; the first Read lands on Extension.
                            case "SOFTWARECLIENTS":
                            case "APPV:SOFTWARECLIENTS":
                            case "SOFTWARECLIENT":
                            case "APPV:SOFTWARECLIENT":
                                break;
                            case "EMAIL":
                            case "APPV:EMAIL":
                                try
                                {
                                    // Email and Browser each get their own sub-reader and parser,
                                    // so a failure inside one leaves that part unset and does not
                                    // affect the other.
                                    sc.Email = ParseScEmail(xS.ReadSubtree());
                                }
                                catch (Exception e1)
                                {
                                    MainWindow.DumpToEventlog(10, ("AppXManifest:SoftwareClient.Email ERR=" + e1.Message));
                                }
                                break;
                            case "BROWSER":
                            case "APPV:BROWSER":
                                try
                                {
                                    sc.Browser = ParseScBrowser(xS.ReadSubtree());
                                }
                                catch (Exception e1)
                                {
                                    MainWindow.DumpToEventlog(10, ("AppXManifest:SoftwareClient.Browser ERR=" + e1.Message));
                                }
                                break;
                            default:
                                MainWindow.DumpToEventlog(11, "AppXManifest:SoftwareClients Unknown element=" + xS.Name);
                                break;
                        }
                        break;
                    case System.Xml.XmlNodeType.Attribute:
                        break;
                }
            }
            manifest.extensions.SoftwareClientList.Add(sc);
        }

        /// <summary>
        /// Builds the Email part of a software client: MakeDefault from an attribute, name,
        /// description and icon texts, the MAPI library names, and nested InstallationInformation,
        /// ShellCommands and MailToProtocol blocks.
        /// </summary>
        private ScEmail ParseScEmail(XmlReader xE)
        {
            ScEmail e = new ScEmail();
            while (xE.Read())
            {
                System.Xml.XmlNodeType nType = xE.NodeType;
                switch (nType)
                {
                    case System.Xml.XmlNodeType.Element:
                        String name = xE.Name.ToUpper();
                        switch (name)
                        {
                            case "EMAIL":
                            case "APPV:EMAIL":
                                try
                                {
                                    // name is reused for the attribute value. Worked example:
                                    // MakeDefault="true" upper-cases to "TRUE" and sets true. A
                                    // missing attribute returns null, ToUpper throws and the catch
                                    // sets false. "false" or any other value leaves MakeDefault as
                                    // created.
                                    name = xE.GetAttribute("MakeDefault").ToUpper();
                                    if (name == "TRUE")
                                    {
                                        e.MakeDefault = true;                                        
                                    }
                                }
                                catch
                                {
                                    e.MakeDefault = false;
                                }
                                break;
                            case "NAME":
                            case "APPV:NAME":
                                try
                                {
                                    e.name = xE.ReadElementContentAsString();
                                }
                                catch (Exception e1)
                                {
                                    MainWindow.DumpToEventlog(10, ("AppXManifest:SoftwareClient.Email.Name ERR=" + e1.Message));
                                }
                                break;
                            case "DESCRIPTION":
                            case "APPV:DESCRIPTION":
                                try
                                {
                                    e.description = xE.ReadElementContentAsString();
                                }
                                catch (Exception e1)
                                {
                                    MainWindow.DumpToEventlog(10, ("AppXManifest:SoftwareClient.Email.Description ERR=" + e1.Message));
                                }
                                break;
                            case "DEFAULTICON":
                            case "APPV:DEFAULTICON":
                                try
                                {
                                    e.defaulticon = xE.ReadElementContentAsString();
                                }
                                catch (Exception e1)
                                {
                                    MainWindow.DumpToEventlog(10, ("AppXManifest:SoftwareClient.Email.DefaultIcon ERR=" + e1.Message));
                                }
                                break;
                            case "INSTALLATIONINFORMATION":
                            case "APPV:INSTALLATIONINFORMATION":
                                try
                                {
                                    // The same installation-information parser serves both Email
                                    // and Browser.
                                    e.InstallationInformation = ParseScEInstallationInformation(xE.ReadSubtree());
                                }
                                catch (Exception e1)
                                {
                                    MainWindow.DumpToEventlog(10, ("AppXManifest:SoftwareClient.Email.InstallationInformation ERR=" + e1.Message));
                                }
                                break;
                            case "SHELLCOMMANDS":
                            case "APPV:SHELLCOMMANDS":
                                try
                                {
                                    e.ShellCommands = ParseScEShellCommands(xE.ReadSubtree());
                                }
                                catch (Exception e1)
                                {
                                    MainWindow.DumpToEventlog(10, ("AppXManifest:SoftwareClient.Email.ShellCommands ERR=" + e1.Message));
                                }
                                break;
                            case "MAPILIBRARY":
                            case "APPV:MAPILIBRARY":
                                try
                                {
                                    e.mapilibrary = xE.ReadElementContentAsString();
                                }
                                catch (Exception e1)
                                {
                                    MainWindow.DumpToEventlog(10, ("AppXManifest:SoftwareClient.Email.MapiLibrary ERR=" + e1.Message));
                                }
                                break;
                            case "EXTENDEDMAPILIBRARY":
                            case "APPV:EXTENDEDMAPILIBRARY":
                                try
                                {
                                    e.extendedmapilibrary = xE.ReadElementContentAsString();
                                }
                                catch (Exception e1)
                                {
                                    MainWindow.DumpToEventlog(10, ("AppXManifest:SoftwareClient.Email.ExtendedMapiLibrary ERR=" + e1.Message));
                                }
                                break;
                            case "MAILTOPROTOCOL":
                            case "APPV:MAILTOPROTOCOL":
                                try
                                {
                                    // MailToProtocol carries its own description, edit flags, icon
                                    // and shell commands.
                                    e.MailToProtocol = ParseScEMailToProtocol(xE.ReadSubtree());
                                }
                                catch (Exception e1)
                                {
                                    MainWindow.DumpToEventlog(10, ("AppXManifest:SoftwareClient.Email.ShellCommands ERR=" + e1.Message));
                                }
                                break;
                            default:
                                MainWindow.DumpToEventlog(11, "AppXManifest:SoctwareClients.Email Unknown element=" + xE.Name);
                                break;
                        }
                        break;
                    case System.Xml.XmlNodeType.Attribute:
                        break;
                }
            }
            return e;
        }


        /// <summary>
        /// Builds the Browser part with the same MakeDefault rule and the same name, description,
        /// icon, installation information and shell commands handling as ParseScEmail. It has no
        /// MAPI library or MailToProtocol cases, so those elements are logged as unknown here.
        /// </summary>
        private ScBrowser ParseScBrowser(XmlReader xE)
        {
            ScBrowser e = new ScBrowser();
            while (xE.Read())
            {
                System.Xml.XmlNodeType nType = xE.NodeType;
                switch (nType)
                {
                    case System.Xml.XmlNodeType.Element:
                        String name = xE.Name.ToUpper();
                        switch (name)
                        {
                            case "BROWSER":
                            case "APPV:BROWSER":
                                try
                                {
                                    // Same attribute rule as for Email: "TRUE" in any letter case
                                    // sets true, a missing attribute sets false, and any other
                                    // value leaves the field as created.
                                    name = xE.GetAttribute("MakeDefault").ToUpper();
                                    if (name == "TRUE")
                                    {
                                        e.MakeDefault = true;
                                    }
                                }
                                catch
                                {
                                    e.MakeDefault = false;
                                }
                                break;
                            case "NAME":
                            case "APPV:NAME":
                                try
                                {
                                    e.name = xE.ReadElementContentAsString();
                                }
                                catch (Exception e1)
                                {
                                    MainWindow.DumpToEventlog(10, ("AppXManifest:SoftwareClient.Browser.Name ERR=" + e1.Message));
                                }
                                break;
                            case "DESCRIPTION":
                            case "APPV:DESCRIPTION":
                                try
                                {
                                    e.description = xE.ReadElementContentAsString();
                                }
                                catch (Exception e1)
                                {
                                    MainWindow.DumpToEventlog(10, ("AppXManifest:SoftwareClient.Browser.Description ERR=" + e1.Message));
                                }
                                break;
                            case "DEFAULTICON":
                            case "APPV:DEFAULTICON":
                                try
                                {
                                    e.defaulticon = xE.ReadElementContentAsString();
                                }
                                catch (Exception e1)
                                {
                                    MainWindow.DumpToEventlog(10, ("AppXManifest:SoftwareClient.Browser.DefaultIcon ERR=" + e1.Message));
                                }
                                break;
                            case "INSTALLATIONINFORMATION":
                            case "APPV:INSTALLATIONINFORMATION":
                                try
                                {
                                    e.InstallationInformation = ParseScEInstallationInformation(xE.ReadSubtree());
                                }
                                catch (Exception e1)
                                {
                                    MainWindow.DumpToEventlog(10, ("AppXManifest:SoftwareClient.Browser.InstallationInformation ERR=" + e1.Message));
                                }
                                break;
                            case "SHELLCOMMANDS":
                            case "APPV:SHELLCOMMANDS":
                                try
                                {
                                    e.ShellCommands = ParseScEShellCommands(xE.ReadSubtree());
                                }
                                catch (Exception e1)
                                {
                                    MainWindow.DumpToEventlog(10, ("AppXManifest:SoftwareClient.Browser.ShellCommands ERR=" + e1.Message));
                                }
                                break;

                            default:
                                MainWindow.DumpToEventlog(11, "AppXManifest:SoctwareClients.Browser Unknown element=" + xE.Name);
                                break;
                        }
                        break;
                    case System.Xml.XmlNodeType.Attribute:
                        break;
                }
            }
            return e;
        }



        /// <summary>
        /// Builds installation information for either client type: RegistrationCommands as a nested
        /// block, and IconsVisible and OEMSettings as text.
        /// </summary>
        private ScInstallationInformation ParseScEInstallationInformation(XmlReader xE)
        {
            ScInstallationInformation ii = new ScInstallationInformation();
            while (xE.Read())
            {
                switch (xE.NodeType)
                {
                    case System.Xml.XmlNodeType.Element:
                        switch (xE.Name.ToUpper())
                        {
                            case "INSTALLATIONINFORMATION":
                            case "APPV:INSTALLATIONINFORMATION":
                                break;
                            case "REGISTRATIONCOMMANDS":
                            case "APPV:REGISTRATIONCOMMANDS":
                                try
                                {
                                    ii.RegistrationCommands = ParseScEMailInsInfoRegCmds(xE.ReadSubtree());
                                }
                                catch (Exception e1)
                                {
                                    MainWindow.DumpToEventlog(10, ("AppXManifest:SoftwareClient.InsInfo.RegCmds ERR=" + e1.Message));
                                }
                                break;
                            case "ICONSVISIBLE":
                            case "APPV:ICONSVISIBLE":
                                try
                                {
                                    // The IconsVisible element is stored in the field named
                                    // iconvisible.
                                    ii.iconvisible = xE.ReadElementContentAsString();
                                }
                                catch (Exception e1)
                                {
                                    MainWindow.DumpToEventlog(10, ("AppXManifest:SoftwareClient.Email.InsInfo.IconVisible ERR=" + e1.Message));
                                }
                                break;
                            case "OEMSETTINGS":
                            case "APPV:OEMSETTINGS":
                                try
                                {
                                    ii.oemsettings = xE.ReadElementContentAsString();
                                }
                                catch (Exception e1)
                                {
                                    MainWindow.DumpToEventlog(10, ("AppXManifest:SoftwareClient.Email.InsInfo.OemSettings ERR=" + e1.Message));
                                }
                                break;
                            default:
                                MainWindow.DumpToEventlog(11, "AppXManifest:SoftwareClients.Email.InsInfo Unknown element=" + xE.Name);
                                break;
                        }
                        break;
                    case System.Xml.XmlNodeType.Attribute:
                        break;
                }
            }
            return ii;
        }

        /// <summary>
        /// Builds the registration commands from the Reinstall, HideIcons and ShowIcons texts, kept
        /// as written; nothing here runs them.
        /// </summary>
        private ScRegistrationCommands ParseScEMailInsInfoRegCmds(XmlReader xE)
        {
            ScRegistrationCommands rc = new ScRegistrationCommands();
            while (xE.Read())
            {
                switch (xE.NodeType)
                {
                    case System.Xml.XmlNodeType.Element:
                        switch (xE.Name.ToUpper())
                        {
                            case "REGISTRATIONCOMMANDS":
                            case "APPV:REGISTRATIONCOMMANDS":
                                break;
                            case "REINSTALL":
                            case "APPV:REINSTALL":
                                try
                                {
                                    rc.reinstall = xE.ReadElementContentAsString();
                                }
                                catch (Exception e1)
                                {
                                    MainWindow.DumpToEventlog(10, ("AppXManifest:SoftwareClient.Rc.ReInstall ERR=" + e1.Message));
                                }
                                break;
                            case "HIDEICONS":
                            case "APPV:HIDEICONS":
                                try
                                {
                                    rc.hideicons = xE.ReadElementContentAsString();
                                }
                                catch (Exception e1)
                                {
                                    MainWindow.DumpToEventlog(10, ("AppXManifest:SoftwareClient.Rc.HideIcons ERR=" + e1.Message));
                                }
                                break;
                            case "SHOWICONS":
                            case "APPV:SHOWICONS":
                                try
                                {
                                    rc.showicons = xE.ReadElementContentAsString();
                                }
                                catch (Exception e1)
                                {
                                    MainWindow.DumpToEventlog(10, ("AppXManifest:SoftwareClient.Rc.ShowIcons ERR=" + e1.Message));
                                }
                                break;
                            default:
                                MainWindow.DumpToEventlog(11, "AppXManifest:SoctwareClients.RC Unknown element=" + xE.Name);
                                break;
                        }
                        break;
                    case System.Xml.XmlNodeType.Attribute:
                        break;
                }
            }
            return rc;
        }





        /// <summary>
        /// Builds the simple pair of ApplicationId and Open used by Email, Browser and
        /// MailToProtocol. This shape differs from ParseShellCommandsFtaStyle, which handles a
        /// default command plus a list of named commands.
        /// </summary>
        private ScShellCommands ParseScEShellCommands(XmlReader xE)
        {
            ScShellCommands sc = new ScShellCommands();
            while (xE.Read())
            {
                switch (xE.NodeType)
                {
                    case System.Xml.XmlNodeType.Element:
                        switch (xE.Name.ToUpper())
                        {
                            case "SHELLCOMMANDS":
                            case "APPV:SHELLCOMMANDS":
                                break;
                            case "APPLICATIONID":
                            case "APPV:APPLICATIONID":
                                try
                                {
                                    sc.ApplicationId = xE.ReadElementContentAsString();
                                }
                                catch (Exception e1)
                                {
                                    MainWindow.DumpToEventlog(10, "AppXManifest:SoftwareClient.Sc.ApplicationId ERR=" + e1.Message);
                                }
                                break;
                            case "OPEN":
                            case "APPV:OPEN":
                                try
                                {
                                    sc.Open = xE.ReadElementContentAsString();
                                }
                                catch (Exception e1)
                                {
                                    MainWindow.DumpToEventlog(10, "AppXManifest:SoftwareClient.Sc.Open ERR=" + e1.Message);
                                }
                                break;
                            default:
                                MainWindow.DumpToEventlog(11, "AppXManifest:SoftwareClients.Sc.ApplicationId Unknown element=" + xE.Name);
                                break;
                        }
                        break;
                    case System.Xml.XmlNodeType.Attribute:
                        break;
                }
            }
            return sc;
        }




        /// <summary>
        /// Builds the MailToProtocol part of an email client, reusing ParseScEShellCommands for its
        /// shell commands.
        /// </summary>
        private ScMailToProtocol ParseScEMailToProtocol(XmlReader xE)
        {
            ScMailToProtocol mt = new ScMailToProtocol();
            while (xE.Read())
            {
                switch (xE.NodeType)
                {
                    case System.Xml.XmlNodeType.Element:
                        switch (xE.Name.ToUpper())
                        {
                            case "MAILTOPROTOCOL":
                            case "APPV:MAILTOPROTOCOL":
                                break;
                            case "DESCRIPTION":
                            case "APPV:DESCRIPTION":
                                try
                                {
                                    mt.description = xE.ReadElementContentAsString();
                                }
                                catch (Exception e1)
                                {
                                    MainWindow.DumpToEventlog(10, "AppXManifest:SoftwareClient.Mt.Description ERR=" + e1.Message);
                                }
                                break;
                            case "EDITFLAGS":
                            case "APPV:EDITFLAGS":
                                try
                                {
                                    mt.editflags = xE.ReadElementContentAsString();
                                }
                                catch (Exception e1)
                                {
                                    MainWindow.DumpToEventlog(10, "AppXManifest:SoftwareClient.Mt.EditFlags ERR=" + e1.Message);
                                }
                                break;
                            case "DEFAULTICON":
                            case "APPV:DEFAULTICON":
                                try
                                {
                                    mt.defaulticon = xE.ReadElementContentAsString();
                                }
                                catch (Exception e1)
                                {
                                    MainWindow.DumpToEventlog(10, "AppXManifest:SoftwareClient.Mt.DefaultIcons ERR=" + e1.Message);
                                }
                                break;
                            case "SHELLCOMMANDS":
                            case "APPV:SHELLCOMMANDS":
                                try
                                {
                                    mt.shellcommands = ParseScEShellCommands(xE.ReadSubtree());
                                }
                                catch (Exception e1)
                                {
                                    MainWindow.DumpToEventlog(10, "AppXManifest:SoftwareClient.Mt.DefaultIcons ERR=" + e1.Message);
                                }
                                break;
                            default:
                                MainWindow.DumpToEventlog(11, "AppXManifest:SoftwareClients.Mt Unknown element=" + xE.Name);
                                break;
                        }
                        break;
                    case System.Xml.XmlNodeType.Attribute:
                        break;
                }
            }
            return mt;
        }




        //ShellCommandsFtaStyle
        private ShellCommandsFtaStyle ParseShellCommandsFtaStyle(XmlReader xS)
        {
            // Builds a ShellCommandsFtaStyle from a ShellCommands block, shared by file type
            // ProgIds and URL protocols: DefaultCommand as text, and one ShellCommandFtaStyle per
            // ShellCommand element. Only element nodes are examined, so text directly inside the
            // block is ignored.
            ShellCommandsFtaStyle scf = new ShellCommandsFtaStyle();
            while (xS.Read())
            {
                System.Xml.XmlNodeType nType = xS.NodeType;
                if (nType == System.Xml.XmlNodeType.Element)
                {
                    String name = xS.Name.ToUpper();                    
                    switch (name)
                    {
                        case "SHELLCOMMANDS":
                        case "APPV:SHELLCOMMANDS":
                            break;
                        case "DEFAULTCOMMAND":
                        case "APPV:DEFAULTCOMMAND":
                            try
                            {
                                scf.DefaultCommand =  xS.ReadElementContentAsString();
                            }
                            catch (Exception e1)
                            {
                                MainWindow.DumpToEventlog(10, "AppXManifest:ShellCommand.DefaultCommand ERR=" + e1.Message);
                            }
                            break;
                        case "SHELLCOMMAND":
                        case "APPV:SHELLCOMMAND":
                            try
                            {
                                // The list is created on the first ShellCommand and appended to
                                // afterwards, so it stays null for a block with only a
                                // DefaultCommand. Creation comes before the parse inside the try,
                                // so a failing first command still leaves an empty list.
                                if (scf.shellcommands == null)
                                {
                                    scf.shellcommands = new List<ShellCommandFtaStyle>();
                                }
                                // ParseAnShellCommandFtaStyle consumes the ShellCommand element,
                                // so its Name, CommandLine and DdeExec children are read only
                                // there.
                                ShellCommandFtaStyle sc = ParseAnShellCommandFtaStyle(xS.ReadSubtree());
                                scf.shellcommands.Add(sc);
                            }
                            catch (Exception e1)
                            {
                                MainWindow.DumpToEventlog(10, "AppXManifest:ShellCommand ERR=" + e1.Message);
                            }
                            break;
                        default:
                            MainWindow.DumpToEventlog(11, "AppXManifest:ShellCommands Unknown element=" + xS.Name);
                            break;
                    }
                }
            }
            return scf;
        }
        /// <summary>
        /// Builds one shell command: ApplicationId, Name, FriendlyName, CommandLine and Extended as
        /// text, plus an optional DdeExec block parsed by ParseADdeExec.
        /// </summary>
        private ShellCommandFtaStyle ParseAnShellCommandFtaStyle(XmlReader xS)
        {
            ShellCommandFtaStyle scf = new ShellCommandFtaStyle();
            while (xS.Read())
            {
                switch (xS.NodeType)
                {
                    case System.Xml.XmlNodeType.Element:
                        switch (xS.Name.ToUpper())
                        {
                            case "SHELLCOMMAND":
                            case "APPV:SHELLCOMMAND":
                                break;
                            case "APPLICATIONID":
                            case "APPV:APPLICATIONID":
                                try
                                {
                                    scf.applicationid = xS.ReadElementContentAsString();
                                }
                                catch (Exception e1)
                                {
                                    MainWindow.DumpToEventlog(10, "AppXManifest:Shellcommand.ApplciationId ERR=" + e1.Message);
                                }
                                break;
                            case "NAME":
                            case "APPV:NAME":
                                try
                                {
                                    scf.name = xS.ReadElementContentAsString();
                                }
                                catch (Exception e1)
                                {
                                    MainWindow.DumpToEventlog(10, "AppXManifest:Shellcommand.Name ERR=" + e1.Message);
                                }
                                break;
                            case "FRIENDLYNAME":
                            case "APPV:FRIENDLYNAME":
                                try
                                {
                                    scf.friendlyname = xS.ReadElementContentAsString();
                                }
                                catch (Exception e1)
                                {
                                    MainWindow.DumpToEventlog(10, "AppXManifest:Shellcommand.FriendlyName ERR=" + e1.Message);
                                }
                                break;
                            case "COMMANDLINE":
                            case "APPV:COMMANDLINE":
                                try
                                {
                                    // CommandLine is kept as written; nothing here expands or
                                    // checks it.
                                    scf.commandline = xS.ReadElementContentAsString();
                                }
                                catch (Exception e1)
                                {
                                    MainWindow.DumpToEventlog(10, "AppXManifest:Shellcommand.Commandline ERR=" + e1.Message);
                                }
                                break;
                            case "DDEEXEC":
                            case "APPV:DDEEXEC":
                                try
                                {
                                    scf.DdeExec = ParseADdeExec(xS.ReadSubtree());
                                }
                                catch (Exception e1)
                                {
                                    MainWindow.DumpToEventlog(10, "AppXManifest:Shellcommand.DdeExec ERR=" + e1.Message);
                                }
                                break;
                            case "EXTENDED":
                            case "APPV:EXTENDED":
                                try
                                {
                                    scf.extended = xS.ReadElementContentAsString();
                                }
                                catch (Exception e1)
                                {
                                    MainWindow.DumpToEventlog(10, "AppXManifest:Shellcommand.Extended ERR=" + e1.Message);
                                }
                                break;
                            default:
                                MainWindow.DumpToEventlog(11, "AppXManifest:ShellCommand Unknown element=" + xS.Name);
                                break;
                        }
                        break;
                    case System.Xml.XmlNodeType.Attribute:
                        break;
                }
            }
            return scf;
        }
        /// <summary>
        /// Builds the DdeExec part of a shell command from the Application, Topic, DdeCommand,
        /// IfExec and NoActivateHandler texts; absent children leave their fields as created.
        /// </summary>
        private DdeExec ParseADdeExec(XmlReader xD)
        {
            DdeExec dde = new DdeExec();
            while (xD.Read())
            {
                switch (xD.NodeType)
                {
                    case System.Xml.XmlNodeType.Element:
                        switch (xD.Name.ToUpper())
                        {
                            case "DDEEXEC":
                            case "APPV:DDEEXEC":
                                break;
                            case "APPLICATION":
                            case "APPV:APPLICATION":
                                try
                                {
                                    dde.application = xD.ReadElementContentAsString();
                                }
                                catch (Exception e1)
                                {
                                    MainWindow.DumpToEventlog(10, "AppXManifest:Shellcommand.DdeExec.Applciation ERR=" + e1.Message);
                                }
                                break;
                            case "TOPIC":
                            case "APPV:TOPIC":
                                try
                                {
                                    dde.topic = xD.ReadElementContentAsString();
                                }
                                catch (Exception e1)
                                {
                                    MainWindow.DumpToEventlog(10, "AppXManifest:Shellcommand.DdeExec.topic ERR=" + e1.Message);
                                }
                                break;
                            case "DDECOMMAND":
                            case "APPV:DDECOMMAND":
                                try
                                {
                                    dde.ddecommand = xD.ReadElementContentAsString();
                                }
                                catch (Exception e1)
                                {
                                    MainWindow.DumpToEventlog(10, "AppXManifest:Shellcommand.DdeExec.ddecommand ERR=" + e1.Message);
                                }
                                break;
                            case "IFEXEC":
                            case "APPV:IFEXEC":
                                // Unlike the other fields, a failed IfExec read is not logged; the
                                // catch stores a single space instead, so after such a failure the
                                // field is non-null and not empty.
                                try
                                {
                                    dde.ifexec = xD.ReadElementContentAsString();
                                }
                                catch
                                {
                                    dde.ifexec = " ";
                                }
                                break;
                            case "NOACTIVATEHANDLER":
                            case "APPV:NOACTIVATEHANDLER":
                                try
                                {
                                    dde.noactivatehandler = xD.ReadElementContentAsString();
                                }
                                catch (Exception e1)
                                {
                                    MainWindow.DumpToEventlog(10, "AppXManifest:Shellcommand.DdeExec.NoActivateHangler ERR=" + e1.Message);
                                }
                                break;
                            default:
                                MainWindow.DumpToEventlog(11, "AppXManifest:ShellCommand.DdeExec Unknown element=" + xD.Name);
                                break;
                        }
                        break;
                    case System.Xml.XmlNodeType.Attribute:
                        break;
                }
            }
            return dde;
        }
    }
}
