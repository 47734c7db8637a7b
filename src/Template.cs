/*
 * Holds one XML document, loaded from a config file picked by OS version and language, from a
 * string or from a stream, and hands out new element nodes for manager, file system, folder
 * filter, object, process and desktop sections. Every node is created by this document but left
 * unattached: callers append it under Root or under a node found with GetNodeByID, then call Save.
 * Text-valued elements go through CreateTextNode, and the module and obj elements through
 * CreateNodeAndAttribute.
 */
using System;
using System.IO;
using System.Xml;
using DravaRio.Logging;
using Dravario.Win32;
using System.Security;
using System.Security.Cryptography;

namespace Dravario.VOS
{
	public class Template
	{
		/// <summary>
		/// The only document; because every factory method creates its nodes from it, they can be
		/// appended here without importing.
		/// </summary>
		private XmlDocument _Doc;

		public Template()
		{
			_Doc = new XmlDocument();
			// With no resolver, external DTDs and entities named in the XML are not fetched while
			// loading.
			_Doc.XmlResolver = null;
			string path = DravaRioDir.GetDravaRioDir("config");

            // Any 6.x version takes Win7.xml and skips the language switch; other major versions
            // fall through to the language choice.
            if (System.Environment.OSVersion.Version.Major == 6)
			{
				_Doc.Load(System.IO.Path.Combine(path, "Win7.xml"));
				return;
			}

			// JP and OTHER share the English template; under default nothing is loaded, so the
			// document stays empty and Root returns null.
			switch (Environment.UniqueInstance.OsLanguage)
			{
				case OSLANGUAGE.CHS:
					_Doc.Load(System.IO.Path.Combine(path,"TemplateXp_CN.xml"));					 
					break;
				case OSLANGUAGE.CHT:
                    _Doc.Load(System.IO.Path.Combine(path, "TemplateXp_TW.xml"));					
					break;
				case OSLANGUAGE.USENG:
                    _Doc.Load(System.IO.Path.Combine(path, "TemplateXp_EN.xml"));					
					break;
				case OSLANGUAGE.JP:
				case OSLANGUAGE.OTHER:
					_Doc.Load(System.IO.Path.Combine(path,"TemplateXp_EN.xml"));					
					break;
				default:
					break;
			}
			
			
		}

		public Template(string template)
		{
			_Doc = new XmlDocument();
			_Doc.XmlResolver = null;
			// LoadXml parses the string as XML text, not as a file path.
			_Doc.LoadXml(template);
		}

		public Template(Stream template)
		{
			_Doc = new XmlDocument();
			_Doc.XmlResolver = null;
			_Doc.Load(template);
		}

		/// <summary>
		/// Writes the current tree, including any nodes callers have appended since loading.
		/// </summary>
		public void Save(string filename)
		{
			_Doc.Save(filename);
		}

		public void Save(XmlWriter writer)
		{
			_Doc.Save(writer);
		}

		public XmlNode Root
		{
			get
			{
				// Null when nothing was loaded, as in the constructor's default branch.
				return _Doc.DocumentElement;
			}
		}

		public XmlNode Macro()
		{
			// An element with an empty namespace URI, so it serializes as a bare <macro/> until
			// children are added.
			return _Doc.CreateNode(XmlNodeType.Element,"macro","");
		}

		public XmlNode Define()
		{
			return _Doc.CreateNode(XmlNodeType.Element,"define","");
		}

		public XmlNode WriteSimulateNode()
		{
			return _Doc.CreateNode(XmlNodeType.Element,"Simulate","");
		}

		public XmlNode CreateUserElement(string strElementName)
		{
			return _Doc.CreateNode(XmlNodeType.Element,strElementName,"");
		}

		public XmlNode CreatNodeAndValue(string node, string value)
		{
			// Public entry to CreateTextNode for callers whose element name has no dedicated
			// helper.
			return CreateTextNode(node, value);
		}

		#region 公共结点
		public XmlNode Name(string value)
		{
			return CreateTextNode("name", value);
		}

		public XmlNode Value(string value)
		{
			return CreateTextNode("value", value);
		}
		#endregion

		#region Manager
		public XmlNode Module_Manager()
		{
			return CreateNodeAndAttribute("module",
				"name", "Manager");
		}

		public XmlNode Load()
		{
			return _Doc.CreateNode(XmlNodeType.Element, "load", "");
		}

		public XmlNode Filename(string value)
		{
			return CreateTextNode("filename", value);
		}

		public XmlNode ModuleName(string value)
		{
			return CreateTextNode("modulename", value);
		}

		public XmlNode Condition(string value)
		{
			return CreateTextNode("condition", value);
		}
		#endregion

		#region FileSystem

		public XmlNode Module_FileSystem()
		{
			return CreateNodeAndAttribute("module",
				"name", "FileSystem");
		}

		public XmlNode Vrmap()
		{
			return _Doc.CreateNode(XmlNodeType.Element,"vrmap","");
		}

		public XmlNode VrmapVirtual()
		{
			return _Doc.CreateNode(XmlNodeType.Element,"virtual","");
		}

		public XmlNode Real()
		{
			return _Doc.CreateNode(XmlNodeType.Element,"real","");
		}

		public XmlNode Path(string value)
		{
			return CreateTextNode("path", value);
		}

		public XmlNode Attr(string value)
		{
			return CreateTextNode("attr", value);
		}

		#endregion

		#region FolderFilter
		public XmlNode Module_FolderFilter()
		{
			return CreateNodeAndAttribute("module",
				"name", "FolderFilter");
		}

		public XmlNode Filter()
		{
			return _Doc.CreateNode(XmlNodeType.Element,"filter","");
		}

		public XmlNode Config()
		{
			return _Doc.CreateNode(XmlNodeType.Element,"config","");
		}


		public XmlNode ClassRoot()
		{
			return _Doc.CreateNode(XmlNodeType.Element,"classroot","");
		}


		public XmlNode Writeback(string value)
		{
			return CreateTextNode("writeback", value);
		}

		public XmlNode RegRoot(string value)
		{
			return CreateTextNode("regroot", value);
		}

		#endregion

		#region ObjManager

		public XmlNode Obj_Port()
		{
			return CreateNodeAndAttribute("obj",
				"name", "Port");
		}

		public XmlNode Obj_Event()
		{
			return CreateNodeAndAttribute("obj",
				"name", "Event");
		}
		public XmlNode Obj_Mutant()
		{
			return CreateNodeAndAttribute("obj",
				"name", "Mutant");
		}
		public XmlNode Obj_Semaphore()
		{
			return CreateNodeAndAttribute("obj",
				"name", "Semaphore");
		}
		
		public XmlNode Obj_NamedPipe()
		{
			return CreateNodeAndAttribute("obj",
				"name", "NamedPipe");
		}
		
		public XmlNode Obj_Section()
		{
			return CreateNodeAndAttribute("obj",
				"name", "Section");
		}
		#endregion
		
		#region HideDLL

		public XmlNode HideDLL()
		{
			return _Doc.CreateNode(XmlNodeType.Element,"hidedll","");
		}

		#endregion
		
		#region ProcessCtl
		
		public XmlNode Processctl()
		{
			return _Doc.CreateNode(XmlNodeType.Element,"processctl","");
		}

		public XmlNode Process()
		{
			return _Doc.CreateNode(XmlNodeType.Element,"process","");
		}
		
		#endregion

		#region Desktop

		public XmlNode Module_Desktop()
		{
			return CreateNodeAndAttribute("module",
				"name", "Desktop");
		}
		
		public XmlNode AllowSwitch(string value)
		{
			return CreateTextNode("allowswitch", value);
		}

		#endregion
		


		public XmlNode GetNodeByID(string key, string value)
		{
			// Starts from the document's second top-level node; with an XML declaration followed
			// by the root element, index 1 is that root.
			return GetNodeByID(_Doc.ChildNodes[1], key, value);
		}

		/// <summary>
		/// Depth-first search that returns the first descendant whose attribute named key equals
		/// value exactly and case-sensitively; the start node itself is never tested.
		/// </summary>
		private XmlNode GetNodeByID(XmlNode node, string key, string value)
		{
			XmlNode rtn = null;
			for (int i = 0; i < node.ChildNodes.Count; i++)
			{
				XmlNode n = node.ChildNodes[i];
				// Text and comment nodes have no attribute collection, so they are neither matched
				// nor searched.
				if (n.Attributes == null)
					continue;

				XmlAttribute attr = n.Attributes[key];
				if (attr != null && attr.Value == value)
				{
					rtn = n;
					break;
				}

				// A child is searched only when it does not match itself, so its subtree is
				// scanned before any later sibling.
				rtn = GetNodeByID(n, key, value);
				if (rtn != null)
					break;
			}
			return rtn;
		}
		
		/// <summary>
		/// For example ("obj", "name", "Port") yields &lt;obj name="Port" /&gt;, the shape every
		/// Module_ and Obj_ helper returns.
		/// </summary>
		private XmlNode CreateNodeAndAttribute(string NodeName, 
			string AttributesName, string AttributesValue)
		{
			XmlNode node = _Doc.CreateNode(XmlNodeType.Element,NodeName,"");
			XmlAttribute attr = _Doc.CreateAttribute(AttributesName);
			attr.Value = AttributesValue;
			node.Attributes.Append(attr);

			return node;
		}

		/// <summary>
		/// Putting the value in a child text node escapes it on save, so CreateTextNode("path",
		/// "a&lt;b") is written as &lt;path&gt;a&amp;lt;b&lt;/path&gt;.
		/// </summary>
		private XmlNode CreateTextNode(string NodeName, string value)
		{
			XmlNode node = _Doc.CreateNode(XmlNodeType.Element, NodeName, "");
			XmlNode nodetext = node.AppendChild(_Doc.CreateNode(XmlNodeType.Text, "", ""));
			nodetext.Value = value;
			return node;
		}
	}
}
