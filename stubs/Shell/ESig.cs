// Stand-in for the EHR desktop shell's e-signature service (BEHESigService): the session's queue
// of items waiting for the user's signature. Items are queued under a registered type code; a
// review asks the user (through the shell's MessageService) to sign, and signed items leave the
// queue.
using System;
using System.Collections.Generic;
using System.Linq;
using MSC.VC.Common.Service.Message;

namespace BEHESigService
{
    public enum TxSignState { Add }

    public class ESigService
    {
        private class Item
        {
            public int Type;
            public string UID, Text, GroupName;
        }

        private readonly List<string> _groups = new List<string>();
        private readonly Dictionary<int, string> _types = new Dictionary<int, string>();
        private readonly List<Item> _queue = new List<Item>();

        public void RegisterGroup(string groupName)
        {
            if (!_groups.Contains(groupName)) _groups.Add(groupName);
        }

        public void RegisterType(int type, string groupName)
        {
            if (!_groups.Contains(groupName)) throw new ArgumentException("Signature group not registered: " + groupName);
            _types[type] = groupName;
        }

        public void Add(int type, string uid, string text, string groupName, TxSignState state)
        {
            if (!_types.ContainsKey(type)) throw new ArgumentException("Signature type not registered: " + type);
            Remove(type, uid);
            _queue.Add(new Item { Type = type, UID = uid, Text = text, GroupName = groupName });
        }

        public void Remove(int type, string uid)
        {
            _queue.RemoveAll(i => i.Type == type && i.UID == uid);
        }

        public bool Exist(int type, string uid)
        {
            return _queue.Any(i => i.Type == type && i.UID == uid);
        }

        /// <summary>Offers the one item for signature; true when the user signs it.</summary>
        public bool ReviewItems(int type, string uid)
        {
            return Sign(_queue.Where(i => i.Type == type && i.UID == uid).ToList());
        }

        /// <summary>Offers every queued item for signature; true when the user signs them. (The flag is not used here.)</summary>
        public bool Review(bool showAll)
        {
            return Sign(_queue.ToList());
        }

        private bool Sign(List<Item> items)
        {
            if (items.Count == 0) return false;
            var text = string.Join("\r\n", items.Select(i => _types[i.Type] + i.GroupName + ": " + i.Text));
            if (MessageService.Ask("Sign these items?\r\n\r\n" + text, "Review / Sign", QuestionType.YesNo) != InteractionResult.Yes)
                return false;
            _queue.RemoveAll(items.Contains);
            return true;
        }
    }
}
