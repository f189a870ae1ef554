/*
 * Keeps a list of monthly entries that grows up to the calendar's current month whenever the
 * current entry or the list is requested. The list is stored inside the object's serialized values
 * as a base64 protobuf blob under "histories".
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;

// One entry per park month, the last one being the running month.
public abstract class TransactionHistories<T> : SerializedRawObject where T : BaseHistoryEntry {

    private List<T> histories = new List<T>();

    protected abstract T createNewTransactionHistoryInstance(int month, int year);

    protected T getCurrentEntry() {
        // Months are counted as year*12 + month-1, so year 2, month 3 is 26, which converts back
        // through i % 12 + 1 and i / 12.
        int now = Calendar.getYear() * 12 + Calendar.getMonth() - 1;
        T last = histories.Count > 0 ? histories[histories.Count - 1] : null;
        // months without any transaction still get their (empty) entry
        for (int i = last == null ? now : last.year * 12 + last.month; i <= now; i++) {
            last = createNewTransactionHistoryInstance(i % 12 + 1, i / 12);
            histories.Add(last);
        }
        return last;
    }

    public ReadOnlyCollection<T> getHistories() {
        getCurrentEntry();
        return histories.AsReadOnly();
    }

    public override void serialize(SerializationContext context, Dictionary<string, object> values) {
        base.serialize(context, values);
        using (MemoryStream stream = new MemoryStream()) {
            Serializer.Serialize(stream, histories);
            values.Add("histories", Convert.ToBase64String(stream.ToArray()));
        }
    }

    public override void deserialize(SerializationContext context, Dictionary<string, object> values) {
        base.deserialize(context, values);
        // Without the key, the existing list is kept.
        if (values.ContainsKey("histories")) {
            using (MemoryStream stream = new MemoryStream(Convert.FromBase64String((string)values["histories"]))) {
                histories = Serializer.Deserialize<List<T>>(stream);
            }
        }
    }
}
