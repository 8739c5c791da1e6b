/*
 * Holds the JSON shapes of the notes API: a note with an id, a title and a body, and the success
 * wrappers that carry one note, a list of notes or neither. The JsonPropertyName attributes map
 * the lowercase wire names onto these properties.
 */
using System.Collections.Generic;

namespace SimpleNotes
{
    public class _SuccessResp
    {
        [System.Text.Json.Serialization.JsonPropertyName("success")]
        public bool Success { get; set; }
    }

    public class _NotesResponse
    {
        [System.Text.Json.Serialization.JsonPropertyName("success")]
        public bool Success { get; set; }

        /// <summary>
        /// Notes, Note, Title and Body start out non-null. A response that lacks one of these
        /// fields therefore deserializes to an empty list, a blank note or an empty string rather
        /// than null.
        /// </summary>
        [System.Text.Json.Serialization.JsonPropertyName("notes")]
        public List<Note> Notes { get; set; } = new List<Note>();

    }
    public class _NoteResponse
    {
        [System.Text.Json.Serialization.JsonPropertyName("success")]
        public bool Success { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("note")]
        public Note Note { get; set; } = new Note();

    }
    public class Note
    {
        [System.Text.Json.Serialization.JsonPropertyName("id")]
        public long Id { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("title")]
        public string Title { get; set; } = "";

        [System.Text.Json.Serialization.JsonPropertyName("body")]
        public string Body { get; set; } = "";
    }
}
