/*
 * Master items keep untyped ArrayList collections of log, task and note ids, each with get,
 * replace and add-one methods, plus an original id; UpdateFromOriginal takes an original item and
 * returns a bool.
 */
using System.Collections;

namespace Shared.Models.ActivityItem
{
    public interface IVelririxMasterActivityItem
    {
        ArrayList GetLogIds();

        void SetLogIds(ArrayList logIds);

        void AddLogId(string logId);

        ArrayList GetTaskIds();

        void SetTaskIds(ArrayList taskIds);

        void AddTaskId(string taskId);

        ArrayList GetNoteIds();

        void SetNoteIds(ArrayList noteIds);

        void AddNoteId(string noteId);

        string GetOriginalId();

        void SetOriginalId(string originalId);

        bool UpdateFromOriginal(IVelririxOriginalActivityItem originalActivityItem);
    }
}
