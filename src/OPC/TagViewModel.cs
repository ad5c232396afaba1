/*
 * Represents one tag for editing: its name, address, ISA and OPC types and description, plus
 * selection and context-menu state. Values are stored through SetField. The two type setters also
 * announce their derived label properties, so a bound view refreshes IsaTypeStr or OPCTypeStr
 * together with the type. All values arrive through the constructor, and Name can be set only
 * there.
 */
using System.Collections.Generic;
using Caliburn.Micro;
using Dalmemex.OPC.Common;
using Dalmemex.OPC.Configurator.Workspace;
using Dalmemex.Common.Wpf;
using static Dalmemex.OPC.Common.Common;

namespace Dalmemex.OPC.Configurator.OPC
{
    internal class TagViewModel : ValidationViewModelBase
    {
        private string name = "Тег";
        public string Name
        {
            get { return name; }
            // Because the setter is private, code outside the class cannot rename a tag after
            // construction.
            private set
            {
                SetField(ref name, value);
            }
        }

        private bool isSelected;
        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                SetField(ref isSelected, value);
            }
        }
        public List<ContextMenuVM> ConMenuCmdList { get; set; } = new List<ContextMenuVM>();

        private ushort address;
        public ushort Address
        {
            get { return address; }
            set
            {
                SetField(ref address, value);
            }
        }

        private TagIsaType isaType;
        public TagIsaType IsaType
        {
            get { return isaType; }
            set
            {
                // The IsaTypeStr notice is raised only when SetField returns true, so assigning
                // the current type again sends no extra label update.
                if (SetField(ref isaType, value))
                    NotifyOfPropertyChange(() => IsaTypeStr);
            }
        }
        /// <summary>
        /// Computed on each read rather than stored, so it can't fall out of step with IsaType.
        /// </summary>
        public string IsaTypeStr => Common.Common.TagIsaTypeDictionary[IsaType];


        private string description = "";

        public string Description
        {
            get { return description; }
            set
            {
                SetField(ref description, value);
            }
        }

        private TagOPCType opcType;

        public TagOPCType OPCType
        {
            get { return opcType; }
            set
            {
                if (SetField(ref opcType, value))
                    NotifyOfPropertyChange(() => OPCTypeStr);
            }
        }

        public string OPCTypeStr => Common.Common.TagOPCTypeDictionary[OPCType];

        /// <summary>
        /// Each label is looked up for the tag's current type whenever it is read. If a type has no
        /// entry in the Common dictionaries, the indexer throws KeyNotFoundException.
        /// </summary>
        public TagViewModel(string name, ushort address, TagIsaType isaType, TagOPCType opcType, string description)
        {
            // Assignment goes through the setters, so each value is stored by SetField and both
            // type assignments also notify their label properties. A null name or description
            // replaces the defaults as given.
            Name = name;
            Address = address;
            IsaType = isaType;
            OPCType = opcType;
            Description = description;
        }
    }
}
