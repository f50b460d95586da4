// Stand-in for the Trello API for Unity: a local board store in the folder named by WUNDERDOKTOR_TRELLO,
// each board a sub-folder, each list a sub-folder of its board; an uploaded card is a text file in its list's folder
// (numbered where its name is taken).
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Trello
{
    public class TrelloAPI : MonoBehaviour
    {
        public static bool boardsPopulated, listsPopulated, isUploaded;
        string key, token, currentBoard, currentList;
        readonly List<string> boards = new List<string>(), lists = new List<string>();

        public void SetKeyToken(string key, string token) { this.key = key; this.token = token; }

        static void Read(string dir, List<string> into)
        {
            into.Clear();
            if (!string.IsNullOrEmpty(dir) && Directory.Exists(dir)) into.AddRange(Directory.GetDirectories(dir));
        }

        public void PopulateBoards()
        {
            boardsPopulated = false;
            Read(Environment.GetEnvironmentVariable("WUNDERDOKTOR_TRELLO"), boards);
            Engine.Trace("[trello] boards: " + boards.Count);
            boardsPopulated = true;
        }

        public void PopulateLists()
        {
            listsPopulated = false;
            Read(currentBoard, lists);
            Engine.Trace("[trello] lists: " + lists.Count);
            listsPopulated = true;
        }

        static string Named(List<string> dirs, string name) { return dirs.Find(d => Path.GetFileName(d) == name); }

        public void SetCurrentBoard(string name) { currentBoard = Named(boards, name); Engine.Trace("[trello] board " + name + (currentBoard == null ? " not found" : "")); }
        public void SetCurrentList(string name) { currentList = Named(lists, name); Engine.Trace("[trello] list " + name + (currentList == null ? " not found" : "")); }
        public string GetCurrentListId() { return currentList ?? string.Empty; }

        // The file of that name in the list's folder, or where it is taken, the first free "name (2)", "name (3)" ...
        static string Free(string dir, string name)
        {
            string path = Path.Combine(dir, name);
            for (int i = 2; File.Exists(path); i++) path = Path.Combine(dir, Path.GetFileNameWithoutExtension(name) + " (" + i + ")" + Path.GetExtension(name));
            return path;
        }

        public void UploadCard(TrelloCard card)
        {
            isUploaded = false;
            string file = string.Join("_", card.name.Split(Path.GetInvalidFileNameChars()));
            File.WriteAllText(Free(card.idList, file + ".txt"), card.name + "\n" + card.desc);
            if (card.fileSource != null) File.WriteAllBytes(Free(card.idList, card.fileName), card.fileSource);
            Engine.Trace("[trello] card '" + card.name + "' -> " + Path.GetFileName(card.idList) + (card.fileSource != null ? " + " + card.fileName : ""));
            isUploaded = true;
        }
    }

    public class TrelloCard
    {
        public string name = string.Empty, desc = string.Empty, idList = string.Empty, fileName;
        public byte[] fileSource;
    }

    public class TrelloSend : MonoBehaviour { }
}
