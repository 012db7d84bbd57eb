/*
 * Keeps a tree of Huid ids over a sequence supplied by the caller. The tree is read from each id's
 * ParentBits, AddressBits, Address and StartsWith, and every change goes through the add and
 * remove callbacks. A node's children sit after the node's ParentBits plus AddressBits. A direct
 * child with Address 0 reserves the address width that CreateChild uses. The wrapper never changes
 * _items itself, so lookups only see additions after the callbacks write them back into that
 * sequence.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace MiroNor.Common.Collections
{
    public sealed class HuidCollectionWrapper : IEnumerable<Huid>
    {
        private readonly IEnumerable<Huid> _items;
        private readonly Action<Huid> _addItem;
        private readonly Action<Huid> _removeItem;
        private readonly Huid _rootId;

        public HuidCollectionWrapper(IEnumerable<Huid> items, Action<Huid> addItem, Action<Huid> removeItem)
        {
            _items = items ?? throw new ArgumentNullException(nameof(items));
            _addItem = addItem ?? throw new ArgumentNullException(nameof(addItem));
            _removeItem = removeItem ?? throw new ArgumentNullException(nameof(removeItem));

            // The root is found only once, here, and it must have ParentBits 0 and Address 1.
            _rootId = _items.FirstOrDefault(id => id.ParentBits == 0 && id.Address == 1);
            if (_rootId == null)
                throw new ArgumentException("The items list must already contain the root id (parentbits=0, address=1)", nameof(items));
        }

        public Huid RootId => _rootId;

        private void InternalAdd(Huid item)
        {
            _addItem(item);
        }

        private bool InternalRemove(Huid value, bool includeChilds = false)
        {
            // Children are copied into a list before any removal, so the callbacks may change the
            // source during the loop. Deeper ids, those with larger ParentBits, are removed before
            // their ancestors.
            var childs = GetChilds(value).ToList();
            if (!includeChilds && childs.Count > 0)
                return false;

            foreach (var child in childs.OrderByDescending(c => c.ParentBits))
                _removeItem(child);

            _removeItem(value);
            return true;
        }

        public IEnumerable<Huid> GetChilds(Huid id)
        {
            // For example, an id with ParentBits 8 and AddressBits 4 gives 12: descendants need
            // ParentBits of at least 12 and must match the id in those first 12 bits.
            var parentBits = id.ParentBits + id.AddressBits;
            return _items.Where(hid => hid.ParentBits >= parentBits && hid.StartsWith(id, parentBits));
        }

        public IEnumerable<Huid> GetDirectChilds(Huid id)
        {
            var parentBits = id.ParentBits + id.AddressBits;
            return _items.Where(hid => hid.ParentBits == parentBits && hid.StartsWith(id, parentBits));
        }

        public bool CreateChildAddressSpace(Huid id, uint addressBits)
        {
            // addressBits must be between 1 and 23.
            if (addressBits < 1 || addressBits > 23)
                throw new ArgumentOutOfRangeException("addressBits bits must be > 0 and < 24");

            // Any direct child counts here, including an existing Address 0 placeholder, so the
            // space can be reserved only once.
            if (GetDirectChilds(id).Any())
                return false;

            InternalAdd(new Huid(id, addressBits, 0));
            return true;
        }

        public uint GetChildAddressSpace(Huid id)
        {
            var reservedSpace = GetDirectChilds(id).FirstOrDefault();
            return reservedSpace?.AddressBits ?? 0;
        }

        public Huid CreateChild(Huid id, uint address = 0, Action<Huid> addItem = null)
        {
            // Single throws if CreateChildAddressSpace never added the Address 0 placeholder, or
            // if there is more than one.
            var reservedSpace = GetDirectChilds(id).Single(c => c.Address == 0);
            // Max includes the placeholder, so the children 0, 1 and 2 give 3, and a node with
            // only the placeholder gets 1.
            if (address == 0)
                address = GetDirectChilds(id).Max(ch => ch.Address) + 1;
            var nextChild = new Huid(id, reservedSpace.AddressBits, address);

            // A supplied addItem is used in place of the wrapper's own add callback, not as well
            // as it.
            if (addItem != null)
                addItem(nextChild);
            else
                InternalAdd(nextChild);

            return nextChild;
        }

        public bool Remove(Huid id, bool includeChilds = false)
        {
            return InternalRemove(id, includeChilds);
        }

        public IEnumerator<Huid> GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
