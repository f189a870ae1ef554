/*
 * Base for the protobuf-stored monthly history entries; the ProtoInclude tags pick the shop or
 * attraction subclass when stored entries are read back.
 */
using ProtoBuf;

[ProtoContract]
[ProtoInclude(10, typeof(AttractionTransactionHistories.HistoryEntry))]
[ProtoInclude(11, typeof(ShopTransactionHistories.HistoryEntry))]
public abstract class BaseHistoryEntry {

    [ProtoMember(1)]
    public int month { get; private set; }

    [ProtoMember(2)]
    public int year { get; private set; }

    protected BaseHistoryEntry(int month, int year) {
        this.month = month;
        this.year = year;
    }

    protected BaseHistoryEntry() {
    }
}
