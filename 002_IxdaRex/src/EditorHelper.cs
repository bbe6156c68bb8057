/*
 * Plain mutable implementation of IComment holding an ID, a date and text. The date-and-text
 * constructor leaves ID at 0, while the copy constructor reads all three values from another
 * IComment, which must not be null.
 */
using System;

namespace IxdaRex {
	[Remoting.ConstructClass(Remoting.ConstructType.Unknown)]
	public sealed class EditorHelper : Seldevel.Model.IComment {
		int id;
		DateTime date;
		string contents;

		public EditorHelper() { }

		public EditorHelper(DateTime commentDate, string commentContents) {
			Date = commentDate;
			Contents = commentContents; }

		public EditorHelper(Seldevel.Model.IComment comment) {
			ID = comment.ID;
			Date = comment.Date;
			Contents = comment.Contents; }

		public int ID {
			get {
				return id; }
			set {
				id = value; } }

		public DateTime Date {
			get {
				return date; }
			set {
				date = value; } }

		public string Contents {
			get {
				return contents; }
			set {
				contents = value; } } } }
