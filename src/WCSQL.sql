CREATE TABLE Category (CategoryID TEXT NOT NULL, CategoryName TEXT, ParentID TEXT, LabelID INTEGER NOT NULL);
CREATE TABLE Contact (LabelID INTEGER NOT NULL, ContactID TEXT NOT NULL, CategoryID TEXT, bDelete INTEGER NOT NULL DEFAULT 0);
CREATE TABLE Fields (FieldID INTEGER NOT NULL, ContactID TEXT NOT NULL, FieldType INTEGER, Value TEXT);
CREATE VIEW CardView AS SELECT Contact.LabelID, Contact.CategoryID, Contact.bDelete, Contact.ContactID, Fields.FieldType, Fields.FieldID, Fields.Value FROM Contact JOIN Fields ON Fields.ContactID = Contact.ContactID ORDER BY Contact.ContactID;
