/*
 * Keeps every fixed text of the guest guide as data and serves it in two ways: bulk registration
 * with the host's translation system, and a single lookup by language and key. German and English
 * sit side by side in three tuple arrays that are joined into one list. Further languages come
 * from two sources per language: an array of guest-facing texts matched to keys by position, and a
 * keyed table for the guest-link page. These are merged into one dictionary per language. The
 * joined list, the German/English index and the merged tables are built on first use and then
 * cached in static fields shared by Register, Has and Text, so no call order is required.
 */
namespace NorreRo.Plugin.GuestGuide;

/// <summary>
/// All shown texts of the plugin – in German (the source language) and English,
/// registered as the plugin's own translations, plus the texts guests see in
/// further languages.
/// </summary>
public static class GuideStrings
{
    /// <summary>
    /// Rows for the admin screens, settings, section kinds, icon names, public pages and printed
    /// cards. A key must be unique across this array, GuestRows and GuestPublicRows, because All
    /// joins the three and both Register and Lookup turn the result into a dictionary, where a
    /// repeated key throws on first use. Where one text of a row holds numbered placeholders, the
    /// other carries the same ones, e.g. "„{0}“ gespeichert." beside "\"{0}\" saved.". The
    /// "guestguide.kind.X" keys and the "guestguide.kind.X.name" keys are separate rows with
    /// different texts, e.g. "Tipps" against "Orte &amp; Tipps".
    /// </summary>
    private static readonly (string Key, string De, string En)[] BaseRows =
    {
        // Gästemappe – Gäste
        ("guestguide.nav", "Gästemappe", "Guest Guide"),

        ("guestguide.tile", "Unterkünfte in der Gästemappe", "Units in the guest guide"),
        ("guestguide.tileSections", "{0} Abschnitte sichtbar", "{0} sections switched on"),

        ("guestguide.links.group", "Gästemappe", "Guest Guide"),
        ("guestguide.links.unit", "Gästemappe: {0}", "Guest guide: {0}"),

        ("guestguide.set.group", "Gästemappe", "Guest Guide"),
        ("guestguide.set.guestUrl", "Adresse für die QR-Karten", "Address for the QR cards"),
        ("guestguide.set.guestUrlHelp", "Leer = die Adresse der Website + /guide. Hat die Gästemappe eine eigene Domain (Einstellungen → Domains, z. B. „guide.villa.eu | /guide“), hier diese eintragen: https://guide.villa.eu – die Karten werden kürzer und der QR-Code leichter lesbar. Nach einer Änderung die Karten neu drucken.", "Empty = the site's address + /guide. If the guide has a domain of its own (Settings → Domains, e.g. \"guide.villa.eu | /guide\"), enter it here: https://guide.villa.eu – the cards get shorter and the QR code easier to read. Reprint the cards after a change."),
        ("guestguide.set.cardColor", "Farbe der QR-Karten", "Colour of the QR cards"),

        ("guestguide.set.chrome", "Darstellung", "Display"),
        ("guestguide.set.chromeSite", "Mit Kopf und Fuß der Website", "With the website's header and footer"),
        ("guestguide.set.chromeApp", "Ohne – wie eine App (Logo und Name oben in der Gästemappe)", "Without – like an app (logo and name at the top of the guide)"),
        ("guestguide.set.chromeHelp", "„Mit“: die Gästemappe steht im Rahmen der Website, ihr Kasten oben heißt „Gästemappe“ (der Name steht ja schon im Kopf), die Sprachwahl ist die der Website. „Ohne“: nur die Gästemappe auf dem Bildschirm – in Farbe und Schrift der Website, mit Logo und Name oben und eigener Sprachwahl. Braucht NorreRo mit Plugin-API 2.4; ältere zeigen sie mit Rahmen.", "\"With\": the guide sits in the website's frame, its top box says \"Guest Guide\" (the name is in the header already), languages are switched with the website's switch. \"Without\": the guide alone on the screen – in the website's colours and fonts, with logo and name at the top and its own language switch. Needs NorreRo with plugin API 2.4; older ones show it with the frame."),

        ("guestguide.set.unitList", "Unterkünfte für Gäste", "Units for guests"),
        ("guestguide.set.unitListAll", "Alle zeigen – Gäste können zwischen den Unterkünften wechseln", "Show all – guests can switch between the units"),
        ("guestguide.set.unitListOwn", "Nur die eigene – die Unterkunft, deren QR-Karte gescannt wurde", "Only their own – the unit whose QR card was scanned"),
        ("guestguide.set.unitListHelp", "„Nur die eigene“: /guide führt Gäste direkt zu ihrer Unterkunft, die Seiten der anderen sehen sie nicht (dort steht „QR-Code scannen“). Allgemeine Abschnitte sehen alle. Eine Unterkunft mit „Jedem mit der Adresse“ bleibt für alle offen.", "\"Only their own\": /guide takes guests straight to their unit, the other units' pages stay hidden from them (they read \"scan the QR code\"). General sections are seen by everybody. A unit set to \"everybody with the address\" stays open to all."),
        ("guestguide.set.cardColorHelp", "Band und Akzente der gedruckten Karten. Auf dem Handy folgt die Gästemappe der Farbe der Website.", "Band and accents of the printed cards. On the phone the guide follows the site's colour."),

        ("guestguide.part.home", "Gästemappe – Startseite", "Guest guide – home"),
        ("guestguide.part.homeHelp", "Startseite der Gästemappe: Kopf, Schnellleiste (WLAN, Check-out, Gastgeber), Wahl der Unterkunft, Kacheln.", "The guide's home: header, quick bar (Wi-Fi, check-out, host), choice of unit, tiles."),
        ("guestguide.part.section", "Gästemappe – Abschnitt", "Guest guide – section"),
        ("guestguide.part.sectionHelp", "Eine geöffnete Kachel: Zurück, Titel, Einleitung, Inhalt.", "One opened tile: back, title, intro, content."),
        ("guestguide.ph.lang", "Sprachwahl", "Language switch"),
        ("guestguide.ph.hero", "Kopf mit Bild, Name und Begrüßung", "Header with picture, name and greeting"),
        ("guestguide.ph.quickbar", "Schnellleiste: WLAN, Check-in/-out, Gastgeber", "Quick bar: Wi-Fi, check-in/-out, host"),
        ("guestguide.ph.units", "Wahl der Unterkunft (Haus mit mehreren)", "Choice of unit (a house with several)"),
        ("guestguide.ph.tiles", "Kacheln der Abschnitte", "Tiles of the sections"),
        ("guestguide.ph.unitName", "Name der Unterkunft", "Name of the unit"),
        ("guestguide.ph.siteName", "Name der Website", "Name of the site"),
        ("guestguide.ph.backUrl", "Adresse zurück zur Übersicht", "Address back to the overview"),
        ("guestguide.ph.backLabel", "Beschriftung „Übersicht“", "Label \"Overview\""),
        ("guestguide.ph.icon", "Symbol (Tabler-Name)", "Icon (Tabler name)"),
        ("guestguide.ph.title", "Titel", "Title"),
        ("guestguide.ph.intro", "Einleitung", "Intro"),
        ("guestguide.ph.content", "Inhalt des Abschnitts", "Content of the section"),
        ("guestguide.kind.arrival.name", "Ankommen", "Arrival"),
        ("guestguide.kind.apartment.name", "Apartment (Daten der Unterkunft)", "Apartment (the unit's data)"),
        ("guestguide.kind.rules.name", "Hausregeln", "House rules"),
        ("guestguide.kind.help.name", "Hilfe & Notfall", "Help & emergency"),
        ("guestguide.kind.places.name", "Orte & Tipps", "Places & tips"),
        ("guestguide.kind.closing.name", "Abschluss (Bewerten, wieder buchen)", "Goodbye (review, book again)"),
        ("guestguide.kind.text.name", "Freier Text", "Free text"),
        ("guestguide.kind.arrival.help", "Adresse mit Routen-Knopf, der Zugang der Unterkunft (nur mit dem QR-Link sichtbar) und Hinweise wie Parken, Schlüssel und Anreise als Einträge.", "Address with a directions button, the unit's access (visible only with the QR link) and notes such as parking, keys and getting here as entries."),
        ("guestguide.kind.apartment.help", "Zeigt die Daten der jeweiligen Unterkunft: WLAN mit Kopier-Knopf, Check-in/-out, Hinweise zur Abreise und zu den Geräten. Gepflegt wird das unter „Unterkünfte“.", "Shows the data of the guest's unit: Wi-Fi with a copy button, check-in/-out, notes on leaving and on the appliances. Edited under \"Units\"."),
        ("guestguide.kind.rules.help", "Hausregeln als Raster aus Symbol und kurzem Text.", "House rules as a grid of icon and short text."),
        ("guestguide.kind.help.help", "Große Knöpfe zum Gastgeber (Anruf, WhatsApp) und zum Notruf, darunter Kontakte wie Arzt, Apotheke, Taxi.", "Big buttons to the host (call, WhatsApp) and to the emergency number, below them contacts such as doctor, pharmacy, taxi."),
        ("guestguide.kind.places.help", "Orte mit Bild, Kategorie, Öffnungszeiten, Telefon, Karten-Link und Rabatt-Hinweis – für Strände, Restaurants, Einkaufen, Ausflüge. Bei mehreren Kategorien erscheinen Filter-Knöpfe.", "Places with picture, category, opening hours, phone, map link and discount note – for beaches, restaurants, shops, trips. With several categories, filter buttons appear."),
        ("guestguide.kind.closing.help", "Zum Schluss: Knöpfe zu Bewertungsportalen (Einträge), „Direkt wieder buchen“ und ein Stammgast-Code.", "At the end: buttons to review sites (entries), \"Book again directly\" and a returning-guest code."),
        ("guestguide.kind.text.help", "Ein freier Text mit Absätzen, Listen und Links.", "A free text with paragraphs, lists and links."),

        ("guestguide.kind.arrival.entries", "Hinweise (Parken, Schlüssel, Anreise …)", "Notes (parking, keys, getting here …)"),
        ("guestguide.kind.rules.entries", "Regeln", "Rules"),
        ("guestguide.kind.help.entries", "Kontakte", "Contacts"),
        ("guestguide.kind.places.entries", "Orte", "Places"),
        ("guestguide.kind.closing.entries", "Bewertungs-Knöpfe", "Review buttons"),
        ("guestguide.kind.arrival.add", "Hinweis hinzufügen", "Add a note"),
        ("guestguide.kind.rules.add", "Regel hinzufügen", "Add a rule"),
        ("guestguide.kind.help.add", "Kontakt hinzufügen", "Add a contact"),
        ("guestguide.kind.places.add", "Ort hinzufügen", "Add a place"),
        ("guestguide.kind.closing.add", "Bewertungs-Knopf hinzufügen", "Add a review button"),
        ("guestguide.kind.arrival.entryName", "Überschrift (z. B. Parken)", "Heading (e.g. Parking)"),
        ("guestguide.kind.rules.entryName", "Regel", "Rule"),
        ("guestguide.kind.help.entryName", "Name", "Name"),
        ("guestguide.kind.places.entryName", "Name", "Name"),
        ("guestguide.kind.closing.entryName", "Beschriftung (z. B. „Auf Google bewerten“)", "Label (e.g. \"Review us on Google\")"),
        ("guestguide.kind.help.categoryHelp", "z. B. Arzt, Apotheke, Taxi, Tierarzt.", "e.g. doctor, pharmacy, taxi, vet."),
        ("guestguide.kind.places.categoryHelp", "z. B. Restaurant, Bar, Bäckerei, Sandstrand – Gäste filtern danach.", "e.g. restaurant, bar, bakery, sandy beach – guests filter by it."),

        // Verwaltung
        ("guestguide.admin.units", "Unterkünfte", "Units"),
        ("guestguide.admin.access", "WLAN & Zugang", "Wi-Fi & access"),
        ("guestguide.admin.accessHelp", "WLAN und Zugang aller Unterkünfte auf einer Seite – gut zum Eintragen am Handy, direkt in der Unterkunft. Jede Karte speichert für sich. Den Zugang in weiteren Sprachen gibt es auf der Seite der Unterkunft („Alle Angaben“).", "Wi-Fi and access of every unit on one page – easy to fill in on the phone, right in the unit. Each card saves on its own. The access text in further languages is on the unit's own page (\"All details\")."),
        ("guestguide.admin.savedUnit", "„{0}“ gespeichert.", "\"{0}\" saved."),
        ("guestguide.admin.openUnit", "Alle Angaben", "All details"),
        ("guestguide.admin.sectionSettings", "Einstellungen des Abschnitts", "Section settings"),
        ("guestguide.admin.sections", "Abschnitte", "Sections"),
        ("guestguide.admin.translations", "Übersetzungen", "Translations"),
        ("guestguide.admin.print", "QR-Karten", "QR cards"),
        ("guestguide.admin.settings", "Einstellungen", "Settings"),
        ("guestguide.admin.open", "Gästemappe ansehen", "View the guide"),
        ("guestguide.admin.view", "Ansehen", "View"),
        ("guestguide.admin.viewSection", "Abschnitt ansehen", "View the section"),
        ("guestguide.admin.edit", "Bearbeiten", "Edit"),
        ("guestguide.admin.save", "Speichern", "Save"),
        ("guestguide.admin.saveAndNew", "Speichern und nächster", "Save and add another"),
        ("guestguide.admin.saved", "Gespeichert.", "Saved."),
        ("guestguide.admin.delete", "Löschen", "Delete"),
        ("guestguide.admin.deleted", "„{0}“ gelöscht.", "\"{0}\" deleted."),
        ("guestguide.admin.up", "Nach oben", "Move up"),
        ("guestguide.admin.down", "Nach unten", "Move down"),
        ("guestguide.admin.on", "an", "on"),
        ("guestguide.admin.off", "aus", "off"),
        ("guestguide.admin.switchOn", "Einschalten", "Switch on"),
        ("guestguide.admin.switchOff", "Ausschalten", "Switch off"),
        ("guestguide.admin.state", "Status", "State"),
        ("guestguide.admin.search", "Suchen …", "Search …"),
        ("guestguide.admin.address", "Adresse", "Address"),
        ("guestguide.admin.defaultLang", "Standard", "default"),
        ("guestguide.admin.translateHelp", "Übersetzung ins {0}: leere Felder zeigen Gästen den Text der Standardsprache (grau als Platzhalter). Adressen, Telefonnummern, Links und WLAN gelten für alle Sprachen und werden in der Standardsprache gepflegt.", "Translation into {0}: empty fields show guests the default language's text (grey as the placeholder). Addresses, phone numbers, links and Wi-Fi are the same in every language and are edited in the default language."),
        ("guestguide.admin.titleFollows", "(Standardtitel in der Sprache des Gastes)", "(default title in the guest's language)"),
        ("guestguide.admin.untranslated", "nicht übersetzt", "not translated"),

        ("guestguide.admin.noUnits", "Noch keine Unterkunft.", "No unit yet."),
        ("guestguide.admin.newUnit", "Neue Unterkunft", "New unit"),
        ("guestguide.admin.newUnitHelp", "Eine Unterkunft ist das, wofür es eine QR-Karte gibt: ein Apartment, eine Villa, ein Zimmer – oder eine Finca, wenn es nur eine gibt. Sie bekommt beim Anlegen ihren QR-Schlüssel.", "A unit is what a QR card is printed for: an apartment, a villa, a room – or the finca, if there is only one. It gets its QR key when it is created."),
        ("guestguide.admin.unitsHelp", "Jede Unterkunft hat ihre Seite /guide/{Adresse} und ihre QR-Karte. Mit nur einer Unterkunft zeigt /guide gleich deren Seite.", "Every unit has its page /guide/{address} and its QR card. With only one unit, /guide shows its page directly."),
        ("guestguide.admin.stay", "Aufenthalt", "Stay"),
        ("guestguide.admin.secrets", "WLAN und Zugang", "Wi-Fi and access"),
        ("guestguide.admin.qr", "QR-Karte", "QR card"),
        ("guestguide.admin.qrLink", "Link der Karte", "The card's link"),
        ("guestguide.admin.qrHelp", "Der Link enthält den QR-Schlüssel: nur wer ihn hat, sieht WLAN-Passwort und Zugang. Nicht weitergeben – er gehört auf die Karte in der Unterkunft.", "The link carries the QR key: only who has it sees the Wi-Fi password and the access. Do not pass it on – it belongs on the card in the unit."),
        ("guestguide.admin.cardA6", "Karte A6 (PDF)", "A6 card (PDF)"),
        ("guestguide.admin.cardTent", "Aufsteller (PDF)", "Tent card (PDF)"),
        ("guestguide.admin.newKey", "Neuen QR-Schlüssel erzeugen", "Create a new QR key"),
        ("guestguide.admin.newKeyConfirm", "Alle gedruckten Karten und gespeicherten Zugänge dieser Unterkunft gelten dann nicht mehr. Danach die Karten neu drucken. Weiter?", "Every printed card and every saved access of this unit stops working. Reprint the cards afterwards. Go on?"),
        ("guestguide.admin.keyRenewed", "Neuer QR-Schlüssel – bitte die Karten neu drucken.", "New QR key – please reprint the cards."),
        ("guestguide.admin.deleteUnitConfirm", "Unterkunft „{0}“ mit ihren Übersetzungen löschen? Abschnitte und Einträge nur für sie werden ausgeschaltet.", "Delete the unit \"{0}\" with its translations? Sections and entries only for it are switched off."),
        ("guestguide.admin.fromSource", "Übernommen aus: {0}. Ein neues Übernehmen aktualisiert Name und Zeiten.", "Taken over from: {0}. Taking over again updates name and times."),
        ("guestguide.admin.importTitle", "Aus Buchungen übernehmen", "Take over from bookings"),
        ("guestguide.admin.importHelp", "Ein anderes Plugin führt Unterkünfte (z. B. Buchungen). Übernommen wird eine Kopie: Name, Adresse, Zeiten, Bild, WLAN und Zugang (nur wo hier noch leer). Bereits übernommene bekommen Name und Zeiten neu.", "Another plugin keeps units (e.g. Bookings). A copy is taken over: name, address, times, picture, Wi-Fi and access (only where still empty here). Units taken over before get their name and times again."),
        ("guestguide.admin.importKnown", "schon übernommen", "taken over before"),
        ("guestguide.admin.importButton", "Übernehmen", "Take over"),
        ("guestguide.admin.importNone", "Keine Unterkunft ausgewählt.", "No unit chosen."),
        ("guestguide.admin.imported", "{0} angelegt, {1} aktualisiert.", "{0} created, {1} updated."),

        ("guestguide.admin.noSections", "Keine Abschnitte.", "No sections."),
        ("guestguide.admin.newSection", "Neuer Abschnitt", "New section"),
        ("guestguide.admin.newSectionOf", "Neuer Abschnitt: {0}", "New section: {0}"),
        ("guestguide.admin.sectionsHelp", "Die Abschnitte sind die Kacheln der Startseite, in dieser Reihenfolge. Ein Abschnitt ohne Inhalt erscheint bei Gästen nicht – die mitgelieferten warten auf Ihre Texte.", "The sections are the tiles of the home page, in this order. A section without content does not appear for guests – the ones that came with the plugin wait for your texts."),
        ("guestguide.admin.kindsHelp", "Die Art bestimmt Aussehen und Felder. Jede Art geht auch mehrmals (z. B. „Orte & Tipps“ für Strände und noch einmal für Ausflüge).", "The kind decides look and fields. Every kind can be used more than once (e.g. \"Places & tips\" for beaches and again for trips)."),
        ("guestguide.admin.deleteSectionConfirm", "Abschnitt „{0}“ mit allen Einträgen und Übersetzungen löschen? (Ausschalten geht in der Liste.)", "Delete the section \"{0}\" with all its entries and translations? (Switching off is in the list.)"),
        ("guestguide.admin.entries", "Einträge", "Entries"),
        ("guestguide.admin.noEntries", "Noch keine Einträge.", "No entries yet."),
        ("guestguide.admin.entryDeleted", "Eintrag gelöscht.", "Entry deleted."),
        ("guestguide.admin.deleteEntryConfirm", "Eintrag „{0}“ löschen?", "Delete the entry \"{0}\"?"),
        ("guestguide.admin.backToSection", "Zum Abschnitt", "To the section"),
        ("guestguide.admin.forUnits", "Für welche Unterkünfte", "For which units"),
        ("guestguide.admin.forUnitsHelp", "Nichts angehakt = für alle. Sonst erscheint der Abschnitt nur bei den angehakten Unterkünften.", "Nothing ticked = for all. Otherwise the section shows only for the units ticked."),
        ("guestguide.admin.forUnitsEntryHelp", "Nichts angehakt = für alle. Sonst sehen ihn nur Gäste der angehakten Unterkünfte.", "Nothing ticked = for all. Otherwise only guests of the units ticked see it."),
        ("guestguide.admin.allUnits", "alle", "all"),
        ("guestguide.admin.iconDefault", "Standard der Art", "Default of the kind"),
        ("guestguide.admin.iconNone", "Kein Symbol", "No icon"),
        ("guestguide.admin.formatTitle", "Texte gestalten", "Formatting texts"),
        ("guestguide.admin.formatHelp", "Leerzeile = neuer Absatz · Zeile mit „- “ = Liste · **fett** · [Text](https://…) = Link (auch tel:+385… und mailto:). Mehr nicht – so sieht es auf jedem Handy gut aus.", "Empty line = new paragraph · line starting with \"- \" = list · **bold** · [text](https://…) = link (also tel:+385… and mailto:). Nothing else – so it looks good on every phone."),

        ("guestguide.admin.oneLanguage", "Die Website hat nur eine Sprache – es gibt nichts zu übersetzen.", "The site has one language – there is nothing to translate."),
        ("guestguide.admin.missingIn", "Fehlt in", "Missing in"),
        ("guestguide.admin.allTranslated", "Alles übersetzt.", "Everything is translated."),
        ("guestguide.admin.translationsHelp", "Was in {0} geschrieben ist und in einer anderen Sprache noch fehlt. Fehlende Texte sehen Gäste in der Standardsprache.", "What is written in {0} and still missing in another language. Guests see missing texts in the default language."),
        ("guestguide.admin.kind.unit", "Unterkunft", "Unit"),
        ("guestguide.admin.kind.section", "Abschnitt", "Section"),
        ("guestguide.admin.kind.entry", "Eintrag", "Entry"),

        ("guestguide.admin.printAll", "Karten aller {0} Unterkünfte", "Cards of all {0} units"),
        ("guestguide.admin.printHelp", "Ein PDF mit einer Seite je Unterkunft. Die A6-Karte passt in einen Bilderrahmen; den Aufsteller in der Mitte falten (die obere Hälfte steht auf dem Kopf und wird so zur Rückseite).", "One PDF with a page per unit. The A6 card fits a picture frame; fold the tent card in the middle (the upper half is upside down and becomes the back)."),
        ("guestguide.admin.format", "Format", "Format"),
        ("guestguide.admin.cardLang", "Sprache der Karte", "Language of the card"),
        ("guestguide.admin.cardEnglish", "Zusätzlich auf Englisch", "English as well"),
        ("guestguide.admin.makePdf", "PDF erzeugen", "Create PDF"),
        ("guestguide.admin.guestUrl", "Adresse auf den Karten", "Address on the cards"),
        ("guestguide.admin.qrLinkBase", "Beginnt mit", "Starts with"),
        ("guestguide.admin.guestUrlHelp", "Ändern unter Einstellungen (eigene Domain der Gästemappe).", "Change it under Settings (the guide's own domain)."),

        // Felder
        ("guestguide.field.name", "Name", "Name"),
        ("guestguide.field.namePlaceholder", "z. B. Apartment Lavanda", "e.g. Apartment Lavanda"),
        ("guestguide.field.slug", "Adresse", "Address"),
        ("guestguide.field.slugHelp", "Kleinbuchstaben, Ziffern, Bindestriche; leer = aus dem Namen. Achtung: eine Änderung macht gedruckte Karten ungültig.", "Lower-case letters, digits, dashes; empty = from the name. Careful: a change makes printed cards invalid."),
        ("guestguide.field.summary", "Kurzinfo", "Short info"),
        ("guestguide.field.image", "Bild", "Picture"),
        ("guestguide.field.checkIn", "Check-in ab", "Check-in from"),
        ("guestguide.field.checkOut", "Check-out bis", "Check-out by"),
        ("guestguide.field.checkoutNotes", "Vor der Abreise", "Before leaving"),
        ("guestguide.field.appliances", "Hinweise zu den Geräten", "Notes on the appliances"),
        ("guestguide.field.appliancesHelp", "Klimaanlage, Herd, Waschmaschine, Pool … Am besten als Liste mit „- “.", "Air conditioning, stove, washing machine, pool … Best as a list with \"- \"."),
        ("guestguide.field.wifiName", "WLAN-Name", "Wi-Fi name"),
        ("guestguide.field.wifiPass", "WLAN-Passwort", "Wi-Fi password"),
        ("guestguide.field.wifiQr", "WLAN-QR-Code auf der Karte (das Handy verbindet sich direkt)", "Wi-Fi QR code on the card (the phone joins directly)"),
        ("guestguide.field.access", "Zugang", "Access"),
        ("guestguide.field.accessHelp", "Schlüsselbox-Code, Türcode, wo der Schlüssel liegt. Sehen nur Gäste mit dem QR-Link.", "Key box code, door code, where the key is. Only guests with the QR link see it."),
        ("guestguide.field.secretMode", "WLAN-Passwort und Zugang zeigen", "Show Wi-Fi password and access"),
        ("guestguide.field.secretKey", "Nur mit dem QR-Link der Karte (empfohlen)", "Only with the card's QR link (recommended)"),
        ("guestguide.field.secretOpen", "Jedem mit der Adresse", "To everybody with the address"),
        ("guestguide.field.secretHelp", "Die Adresse /guide/… ist leicht zu raten und wird geteilt; der QR-Link trägt einen Schlüssel, den nur die Karte in der Unterkunft hat.", "The address /guide/… is easy to guess and gets shared; the QR link carries a key only the card in the unit has."),

        ("guestguide.field.active", "Unterkunft ist sichtbar", "Unit is visible"),
        ("guestguide.field.activeSection", "Abschnitt ist eingeschaltet", "Section is switched on"),
        ("guestguide.field.activeEntry", "Eintrag ist sichtbar", "Entry is visible"),

        ("guestguide.field.title", "Titel", "Title"),
        ("guestguide.field.titleHelp", "Leer = der Standardtitel, in der Sprache des Gastes.", "Empty = the default title, in the guest's language."),
        ("guestguide.field.kind", "Art", "Kind"),
        ("guestguide.field.icon", "Symbol", "Icon"),
        ("guestguide.field.iconHelp", "Wird gezeigt, solange der Eintrag kein Bild hat.", "Shown while the entry has no picture."),
        ("guestguide.field.intro", "Einleitung", "Intro"),
        ("guestguide.field.introHelp", "Ein, zwei Sätze oben im Abschnitt.", "One or two sentences at the top of the section."),
        ("guestguide.field.body", "Text unten", "Text below"),
        ("guestguide.field.text", "Text", "Text"),
        ("guestguide.field.textHelp", "Absätze, Listen mit „- “, **fett**, [Link](https://…).", "Paragraphs, lists with \"- \", **bold**, [link](https://…)."),
        ("guestguide.field.address", "Adresse", "Address"),
        ("guestguide.field.entryAddressHelp", "Optional: zeigt einen Routen-Knopf (z. B. zum Parkplatz).", "Optional: shows a directions button (e.g. to the car park)."),
        ("guestguide.field.mapUrl", "Karten-Link", "Map link"),
        ("guestguide.field.mapUrlHelp", "Leer = Google-Maps-Suche nach der Adresse. Sonst ein https-Link (z. B. aus „Teilen“ in Google Maps).", "Empty = a Google Maps search for the address. Otherwise an https link (e.g. from \"Share\" in Google Maps)."),
        ("guestguide.field.hostName", "Name", "Name"),
        ("guestguide.field.hostNameHelp", "Wer für die Gäste da ist, z. B. „Andrea“ – erscheint in der Schnellleiste und auf den Knöpfen („Andrea anrufen“).", "Who is there for the guests, e.g. \"Andrea\" – shown in the quick bar and on the buttons (\"Call Andrea\")."),
        ("guestguide.field.hostPhone", "Telefon des Gastgebers", "Host's phone"),
        ("guestguide.field.hostWhatsapp", "WhatsApp des Gastgebers", "Host's WhatsApp"),
        ("guestguide.field.whatsappHelp", "Leer = dieselbe Nummer wie das Telefon. Mit Ländervorwahl (+385 …).", "Empty = the same number as the phone. With the country code (+385 …)."),
        ("guestguide.field.emergency", "Notrufnummer", "Emergency number"),
        ("guestguide.field.phone", "Telefon", "Phone"),
        ("guestguide.field.phoneHelp", "Mit Ländervorwahl (+385 …), damit es aus jedem Netz klappt.", "With the country code (+385 …), so it works from any network."),
        ("guestguide.field.whatsapp", "WhatsApp", "WhatsApp"),
        ("guestguide.field.webUrl", "Website", "Website"),
        ("guestguide.field.category", "Kategorie", "Category"),
        ("guestguide.field.distance", "Entfernung", "Distance"),
        ("guestguide.field.distancePlaceholder", "350 m · 5 min zu Fuß", "350 m · 5 min on foot"),
        ("guestguide.field.hours", "Öffnungszeiten", "Opening hours"),
        ("guestguide.field.hoursPlaceholder", "täglich 8–22 Uhr", "daily 8 am – 10 pm"),
        ("guestguide.field.discount", "Rabatt-Hinweis", "Discount note"),
        ("guestguide.field.discountHelp", "z. B. „10 % mit dieser Gästemappe“ – erscheint als Abzeichen.", "e.g. \"10 % with this guest guide\" – shown as a badge."),
        ("guestguide.field.reviewUrl", "Link zur Bewertung", "Link to the review"),
        ("guestguide.field.reviewUrlHelp", "https-Link zur Bewertungsseite (Google, Booking.com, Airbnb …).", "https link to the review page (Google, Booking.com, Airbnb …)."),
        ("guestguide.field.bookUrl", "Link „Direkt wieder buchen“", "\"Book again directly\" link"),
        ("guestguide.field.bookUrlHelp", "z. B. /buchen oder die Anfrage-Seite der Website.", "e.g. /book or the site's request page."),
        ("guestguide.field.code", "Stammgast-Code", "Returning-guest code"),
        ("guestguide.field.codeHelp", "Optional: ein Code für die nächste Direktbuchung, den Gäste kopieren können.", "Optional: a code for the next direct booking that guests can copy."),

        // Meldungen
        ("guestguide.err.nameMissing", "Bitte einen Namen eingeben.", "Please enter a name."),
        ("guestguide.err.noUnit", "Diese Unterkunft gibt es nicht (mehr).", "This unit does not exist (any more)."),
        ("guestguide.err.noSection", "Diesen Abschnitt gibt es nicht (mehr).", "This section does not exist (any more)."),
        ("guestguide.err.noEntry", "Diesen Eintrag gibt es nicht (mehr).", "This entry does not exist (any more)."),
        ("guestguide.err.kind", "Unbekannte Art von Abschnitt.", "Unknown kind of section."),
        ("guestguide.err.noEntries", "Dieser Abschnitt hat keine Einträge.", "This section has no entries."),

        // Symbole (nur die Namen – gezeigt wird ein passendes Tabler-Icon)
        ("guestguide.icon.noSmoking", "Nichtraucher", "No smoking"),
        ("guestguide.icon.noPets", "Keine Haustiere", "No pets"),
        ("guestguide.icon.pets", "Haustiere", "Pets"),
        ("guestguide.icon.quiet", "Ruhezeiten", "Quiet hours"),
        ("guestguide.icon.noParty", "Keine Partys", "No parties"),
        ("guestguide.icon.visitors", "Besuch", "Visitors"),
        ("guestguide.icon.pool", "Pool", "Pool"),
        ("guestguide.icon.waste", "Müll trennen", "Recycling"),
        ("guestguide.icon.energy", "Strom sparen", "Save energy"),
        ("guestguide.icon.aircon", "Klimaanlage", "Air conditioning"),
        ("guestguide.icon.shoes", "Schuhe", "Shoes"),
        ("guestguide.icon.towels", "Handtücher", "Towels"),
        ("guestguide.icon.grill", "Grill", "Barbecue"),
        ("guestguide.icon.noFire", "Kein offenes Feuer", "No open fire"),
        ("guestguide.icon.key", "Schlüssel", "Key"),
        ("guestguide.icon.time", "Uhrzeit", "Time"),
        ("guestguide.icon.children", "Kinder", "Children"),
        ("guestguide.icon.parking", "Parken", "Parking"),
        ("guestguide.icon.info", "Info", "Info"),
        ("guestguide.icon.car", "Auto", "Car"),
        ("guestguide.icon.plane", "Flugzeug", "Plane"),
        ("guestguide.icon.bus", "Bus", "Bus"),
        ("guestguide.icon.ferry", "Fähre / Boot", "Ferry / boat"),
        ("guestguide.icon.door", "Tür", "Door"),
        ("guestguide.icon.place", "Ort", "Place"),
        ("guestguide.icon.google", "Google", "Google"),
        ("guestguide.icon.airbnb", "Airbnb", "Airbnb"),
        ("guestguide.icon.star", "Stern", "Star"),
        ("guestguide.icon.web", "Website", "Website"),
        ("guestguide.icon.home", "Haus", "House"),
        ("guestguide.icon.rules", "Liste", "List"),
        ("guestguide.icon.help", "Rettungsring", "Lifebuoy"),
        ("guestguide.icon.beach", "Strand", "Beach"),
        ("guestguide.icon.shopping", "Einkaufen", "Shopping"),
        ("guestguide.icon.food", "Essen", "Food"),
        ("guestguide.icon.bar", "Bar", "Bar"),
        ("guestguide.icon.coffee", "Café", "Café"),
        ("guestguide.icon.trip", "Ausflug", "Trip"),
        ("guestguide.icon.bike", "Fahrrad", "Bike"),
        ("guestguide.icon.hiking", "Wandern", "Hiking"),
        ("guestguide.icon.pharmacy", "Apotheke", "Pharmacy"),
        ("guestguide.icon.doctor", "Arzt", "Doctor"),
        ("guestguide.icon.heart", "Herz", "Heart"),
        ("guestguide.icon.sun", "Sonne", "Sun"),
        ("guestguide.icon.sights", "Sehenswürdigkeit", "Sights"),
        ("guestguide.icon.wifi", "WLAN", "Wi-Fi"),

        // Sichtbare Texte der Gästemappe (öffentliche Seiten und gedruckte Karten)
        ("guestguide.pub.title", "Gästemappe", "Guest Guide"),
        ("guestguide.pub.welcome", "Willkommen", "Welcome"),
        ("guestguide.pub.houseLead", "Alles für Ihren Aufenthalt – WLAN, Hausregeln, Tipps und Hilfe.", "Everything for your stay – Wi-Fi, house rules, tips and help."),
        ("guestguide.pub.chooseUnit", "Ihre Unterkunft", "Your accommodation"),
        ("guestguide.pub.sections", "Themen", "Topics"),
        ("guestguide.pub.empty", "Die Gästemappe wird gerade vorbereitet.", "The guest guide is being prepared."),
        ("guestguide.pub.back", "Übersicht", "Overview"),
        ("guestguide.pub.language", "Sprache", "Language"),
        ("guestguide.pub.wifi", "WLAN", "Wi-Fi"),
        ("guestguide.pub.password", "Passwort", "Password"),
        ("guestguide.pub.copyPassword", "Passwort kopieren", "Copy password"),
        ("guestguide.pub.noPassword", "Ohne Passwort", "No password"),
        ("guestguide.pub.copied", "Kopiert", "Copied"),
        ("guestguide.pub.copy", "Kopieren", "Copy"),
        ("guestguide.pub.locked", "Steht auf der Karte in Ihrer Unterkunft – bitte dort den QR-Code scannen.", "It's on the card in your accommodation – please scan the QR code there."),
        ("guestguide.pub.wifiQr", "QR-Code zum Verbinden zeigen", "Show QR code to connect"),
        ("guestguide.pub.checkIn", "Check-in", "Check-in"),
        ("guestguide.pub.checkOut", "Check-out", "Check-out"),
        ("guestguide.pub.yourHost", "Ihr Kontakt", "Your host"),
        ("guestguide.pub.call", "Anrufen", "Call"),
        ("guestguide.pub.address", "Adresse", "Address"),
        ("guestguide.pub.route", "Route", "Directions"),
        ("guestguide.pub.copyAddress", "Adresse kopieren", "Copy address"),
        ("guestguide.pub.access", "Zugang", "Getting in"),
        ("guestguide.pub.beforeLeaving", "Vor der Abreise", "Before you leave"),
        ("guestguide.pub.appliances", "Geräte & Hinweise", "Appliances & tips"),
        ("guestguide.pub.callHost", "Gastgeber anrufen", "Call your host"),
        ("guestguide.pub.writeHost", "Nachricht an den Gastgeber", "Message your host"),
        ("guestguide.pub.callName", "{0} anrufen", "Call {0}"),
        ("guestguide.pub.switchUnit", "Andere Unterkunft wählen", "Choose another accommodation"),
        ("guestguide.pub.writeName", "Nachricht an {0}", "Message {0}"),
        ("guestguide.pub.emergency", "Notruf {0}", "Emergency {0}"),
        ("guestguide.pub.emergencyText", "Polizei, Feuerwehr, Rettungsdienst", "Police, fire brigade, ambulance"),
        ("guestguide.pub.all", "Alle", "All"),
        ("guestguide.pub.website", "Website", "Website"),
        ("guestguide.pub.review", "Hat es Ihnen gefallen?", "Did you enjoy your stay?"),
        ("guestguide.pub.bookAgain", "Direkt wieder buchen", "Book again directly"),
        ("guestguide.pub.bookAgainText", "Beim nächsten Mal direkt bei uns buchen – ohne Umweg über ein Portal.", "Next time, book directly with us – no booking portal in between."),
        ("guestguide.pub.code", "Ihr Stammgast-Code", "Your returning-guest code"),
        ("guestguide.pub.bookNow", "Jetzt anfragen", "Check availability"),

        ("guestguide.pub.scanHint", "Scannen Sie den QR-Code in Ihrer Unterkunft, um Ihre Gästemappe zu öffnen.", "Scan the QR code in your accommodation to open your guest guide."),

        // Gedruckte Karten
        ("guestguide.card.kicker", "Gästemappe", "Guest Guide"),
        ("guestguide.card.scan", "Scannen: WLAN, Hausregeln & Tipps", "Scan for Wi-Fi, house rules & tips"),
        ("guestguide.card.wifi", "WLAN", "Wi-Fi"),
        ("guestguide.card.password", "Passwort", "Password"),

        // Vorgaben der Art (werden übernommen, wo ein Abschnitt leer angelegt wird)
        ("guestguide.kind.arrival", "Ankommen", "Arrival"),
        ("guestguide.kind.apartment", "Ihr Apartment", "Your apartment"),
        ("guestguide.kind.rules", "Hausregeln", "House rules"),
        ("guestguide.kind.help", "Hilfe & Notfall", "Help & emergency"),
        ("guestguide.kind.places", "Tipps", "Tips"),
        ("guestguide.kind.closing", "Bis bald", "See you soon"),
        ("guestguide.kind.text", "Info", "Info"),
        ("guestguide.preset.beaches", "Strände", "Beaches"),
        ("guestguide.preset.shopping", "Einkaufen", "Shopping"),
        ("guestguide.preset.food", "Essen & Bars", "Food & bars"),
        ("guestguide.preset.trips", "Ausflüge", "Day trips"),
    };

    /// <summary>The admin's texts for the personal guest links.</summary>
    public static readonly (string Key, string De, string En)[] GuestRows =
    {
        // Gästelink
        ("guestguide.set.linkDays", "Gästelinks gelten nach der Abreise noch (Tage)", "Guest links stay valid after departure (days)"),
        ("guestguide.set.linkDaysHelp", "Danach öffnet ein persönlicher Gästelink nicht mehr und wird gelöscht (Vorname, Daten, Ankunftszeit). Standard 14 – genug für die Bewertung.", "After that a personal guest link no longer opens and is deleted (first name, dates, arrival time). Default 14 – enough for a review."),
        ("guestguide.admin.onboarding", "Onboarding (persönliche Gästelinks)", "Onboarding (personal guest links)"),
        ("guestguide.admin.onboardingHelp", "Diese Texte erscheinen als Schritte auf dem persönlichen Gästelink („Willkommen, Anna!“). Ein leerer Schritt erscheint nicht. Den Code der Schlüsselbox bitte nur unter „Zugang“ – der zeigt sich erst ab dem Tag vor der Anreise.", "These texts appear as steps on the personal guest link (\"Welcome, Anna!\"). An empty step is left out. Please put the key box code under \"Access\" only – it shows from the day before arrival."),
        ("guestguide.admin.guests", "Gästelinks", "Guest links"),
        ("guestguide.admin.newGuest", "Neuer Gästelink", "New guest link"),
        ("guestguide.admin.newGuestHelp", "Für Gäste eines Portals (Booking.com, Airbnb, Rentlio) oder ohne Buchungs-Plugin: Vorname, Unterkunft, Anreise und Abreise. Danach können Sie den Link kopieren, per WhatsApp schicken oder als QR-Code zeigen. Direktbuchungen bekommen ihren Link automatisch (Gastseite und Mails des Buchungs-Plugins).", "For guests of a portal (Booking.com, Airbnb, Rentlio) or without the booking plugin: first name, unit, arrival and departure. Then copy the link, send it on WhatsApp or show it as a QR code. Direct bookings get their link by themselves (the booking plugin's guest page and mails)."),
        ("guestguide.admin.noGuests", "Noch keine Gästelinks.", "No guest links yet."),
        ("guestguide.admin.guestsHelp", "Gespeichert werden nur Vorname, Unterkunft, Daten, Sprache und die mitgeteilte Ankunftszeit. {0} Tage nach der Abreise öffnet ein Link nicht mehr und wird gelöscht (Einstellungen).", "Only first name, unit, dates, language and the arrival time a guest told are stored. {0} days after departure a link no longer opens and is deleted (settings)."),
        ("guestguide.admin.unit", "Unterkunft", "Unit"),
        ("guestguide.admin.stayDates", "Aufenthalt", "Stay"),
        ("guestguide.admin.arrivalTime", "Ankunftszeit", "Arrival time"),
        ("guestguide.admin.origin", "Herkunft", "Origin"),
        ("guestguide.admin.guestFromBooking", "Direktbuchung", "Direct booking"),
        ("guestguide.admin.guestByHand", "Von Hand", "By hand"),
        ("guestguide.admin.guestRevoked", "Gesperrt", "Revoked"),
        ("guestguide.admin.guestEnded", "Abgelaufen", "Ended"),
        ("guestguide.admin.guestHere", "Vor Ort", "Staying"),
        ("guestguide.admin.guestComing", "Kommt noch", "Coming"),
        ("guestguide.admin.guestLeft", "Abgereist", "Left"),
        ("guestguide.admin.guestNeedsUnit", "Legen Sie zuerst eine Unterkunft an.", "Please create a unit first."),
        ("guestguide.admin.createGuest", "Link erzeugen", "Create link"),
        ("guestguide.admin.guestLink", "Persönlicher Link", "Personal link"),
        ("guestguide.admin.notTold", "noch nicht mitgeteilt", "not told yet"),
        ("guestguide.admin.guestValid", "Gilt bis", "Valid until"),
        ("guestguide.admin.guestOnce", "Den Link zeigen wir nur einmal, direkt nach dem Erzeugen – gespeichert ist nur sein Fingerabdruck. Brauchen Sie ihn noch einmal, erzeugen Sie einen neuen (der alte gilt dann nicht mehr).", "The link is shown once only, right after it was made – only its fingerprint is stored. If you need it again, create a new one (the old one then stops working)."),
        ("guestguide.admin.guestRenew", "Neuen Link erzeugen", "Create a new link"),
        ("guestguide.admin.guestRenewConfirm", "Neuen Link erzeugen? Der bisherige Link (auch der aus Mails) öffnet dann nicht mehr.", "Create a new link? The previous link (also the one in mails) will stop working."),
        ("guestguide.admin.guestRevoke", "Sperren", "Revoke"),
        ("guestguide.admin.guestRevokeConfirm", "Link sperren? Er öffnet dann nicht mehr. Mit „Neuen Link erzeugen“ bekommt der Gast später einen neuen.", "Revoke the link? It will stop opening. \"Create a new link\" gives the guest a new one later."),
        ("guestguide.admin.guestDeletedBooking", "Der Link von {0} ist gesperrt und wird am Ende seiner Frist gelöscht (eine Direktbuchung würde ihn sonst mit der nächsten Mail neu anlegen).", "{0}'s link is revoked and will be deleted at the end of its period (a direct booking would otherwise create it again with the next mail)."),
        ("guestguide.admin.guestRevokedDone", "Der Link ist gesperrt.", "The link is revoked."),
        ("guestguide.admin.guestDeleteConfirm", "Gästelink von {0} löschen?", "Delete {0}'s guest link?"),
        ("guestguide.admin.guestCreated", "Der Gästelink für {0} ist fertig.", "The guest link for {0} is ready."),
        ("guestguide.admin.guestRenewed", "{0} hat einen neuen Link – der alte öffnet nicht mehr.", "{0} has a new link – the old one no longer opens."),
        ("guestguide.admin.guestShownOnce", "Jetzt kopieren oder verschicken: Dieser Link wird nur dieses eine Mal angezeigt.", "Copy or send it now: this link is shown this one time only."),
        ("guestguide.admin.shareWhatsapp", "Per WhatsApp senden", "Send on WhatsApp"),
        ("guestguide.admin.backToGuest", "Zum Gästelink", "Back to the guest link"),
        ("guestguide.admin.message", "Nachricht", "Message"),
        ("guestguide.admin.guestQrHelp", "Zum Abfotografieren oder Ausdrucken – führt direkt zur persönlichen Seite.", "To photograph or print – leads straight to the personal page."),
        ("guestguide.field.obTravel", "Anreise (Anfahrt, Parken)", "Getting here (directions, parking)"),
        ("guestguide.field.obTravelHelp", "Wie man herkommt und wo man parkt. Die Adresse mit Route kommt aus dem Abschnitt „Ankommen“.", "How to get here and where to park. The address with the route comes from the \"Arrival\" section."),
        ("guestguide.field.obCheckin", "Check-in", "Check-in"),
        ("guestguide.field.obCheckinHelp", "Was zum Check-in nötig ist, z. B. „Bitte Ausweise aller Mitreisenden bereithalten“. Bei Direktbuchungen steht hier zusätzlich der Online-Check-in.", "What check-in needs, e.g. \"Please have the IDs of all travellers ready\". For direct bookings the online check-in is shown here too."),
        ("guestguide.field.obKeys", "Schlüsselübergabe (Ort und Uhrzeit)", "Key handover (place and time)"),
        ("guestguide.field.obKeysHelp", "Wo und wann es die Schlüssel gibt – ohne Code. Der Code steht unter „Zugang“ und zeigt sich erst ab dem Tag vor der Anreise.", "Where and when the keys are handed over – without a code. The code goes under \"Access\" and shows from the day before arrival."),

        ("guestguide.field.firstName", "Vorname", "First name"),
        ("guestguide.field.firstNameHelp", "Nur der Vorname – für „Willkommen, Anna!“.", "The first name only – for \"Welcome, Anna!\"."),
        ("guestguide.field.arrival", "Anreise", "Arrival"),
        ("guestguide.field.departure", "Abreise", "Departure"),
        ("guestguide.field.guestLocale", "Sprache des Gastes", "Guest's language"),
        ("guestguide.field.guestLocaleHelp", "In dieser Sprache öffnet der Link und ist die WhatsApp-Nachricht geschrieben.", "The link opens in this language and the WhatsApp message is written in it."),

        ("guestguide.err.noGuest", "Diesen Gästelink gibt es nicht.", "This guest link does not exist."),
        ("guestguide.err.guestName", "Bitte den Vornamen eintragen.", "Please enter the first name."),
        ("guestguide.err.guestUnit", "Bitte eine Unterkunft wählen.", "Please choose a unit."),
        ("guestguide.err.guestDates", "Bitte Anreise und Abreise wählen (Abreise nach der Anreise, höchstens {0} Nächte).", "Please choose arrival and departure (departure after arrival, at most {0} nights)."),
    };

    /// <summary>
    /// The visitor's guest-link page and its WhatsApp message. Shorter than
    /// the rest: the page is the home you come back to before and during the stay, not
    /// a leaflet to read in one sitting.
    /// </summary>
    public static readonly (string Key, string De, string En)[] GuestPublicRows =
    {
        ("guestguide.guest.hello", "Willkommen, {0}!", "Welcome, {0}!"),
        ("guestguide.guest.steps", "Ihre Schritte", "Your steps"),
        ("guestguide.guest.countdown", "Noch {0} Tage bis zur Anreise", "{0} days to go"),
        ("guestguide.guest.tomorrow", "Morgen geht es los!", "Tomorrow is the day!"),
        ("guestguide.guest.today", "Heute ist Ihr Anreisetag – willkommen!", "Today is your arrival day – welcome!"),
        ("guestguide.guest.during", "Schön, dass Sie da sind! Abreise am {0}", "Lovely to have you here! Departure on {0}"),
        ("guestguide.guest.lastDay", "Heute ist Abreisetag – gute Heimreise!", "Today is departure day – safe travels!"),
        ("guestguide.guest.after", "Danke für Ihren Besuch!", "Thank you for staying with us!"),
        ("guestguide.guest.step.travel", "Anreise", "Getting here"),
        ("guestguide.guest.checkInFrom", "Check-in ab {0}", "Check-in from {0}"),
        ("guestguide.guest.step.arrivalTime", "Ankunftszeit mitteilen", "Tell us your arrival time"),
        ("guestguide.guest.arrivalTimeText", "Wann kommen Sie ungefähr an? Dann können wir Sie in Ruhe empfangen.", "Roughly when will you arrive? Then we can welcome you in peace."),
        ("guestguide.guest.time", "Uhrzeit", "Time"),
        ("guestguide.guest.tell", "Mitteilen", "Send"),
        ("guestguide.guest.change", "Ändern", "Change"),
        ("guestguide.guest.told", "Sie kommen gegen {0} an – danke!", "You arrive around {0} – thank you!"),
        ("guestguide.guest.thanks", "Danke, angekommen!", "Thanks, received!"),
        ("guestguide.guest.badTime", "Bitte eine Uhrzeit wählen.", "Please choose a time."),
        ("guestguide.guest.step.checkin", "Check-in", "Check-in"),
        ("guestguide.guest.checkinText", "Bitte tragen Sie vorab die Angaben aller Mitreisenden ein – das spart Zeit bei der Ankunft.", "Please enter the details of all travellers in advance – it saves time on arrival."),
        ("guestguide.guest.checkinNow", "Jetzt online einchecken", "Check in online now"),
        ("guestguide.guest.checkinDone", "Online-Check-in erledigt – danke!", "Online check-in done – thank you!"),
        ("guestguide.guest.checkinChange", "Angaben ansehen oder ändern", "View or change details"),
        ("guestguide.guest.step.keys", "Schlüsselübergabe", "Key handover"),
        ("guestguide.guest.secretFrom", "Steht hier ab dem {0} (Tag vor der Anreise).", "Shown here from {0} (the day before arrival)."),
        ("guestguide.guest.step.stay", "Vor Ort", "During your stay"),
        ("guestguide.guest.allGuide", "Alles in der Gästemappe", "Everything in the guest guide"),
        ("guestguide.guest.step.departure", "Abreise", "Departure"),
        ("guestguide.guest.checkOutUntil", "Check-out bis {0}", "Check-out by {0}"),
        ("guestguide.guest.goneTitle", "Dieser Link öffnet nicht (mehr)", "This link does not open (any more)"),
        ("guestguide.guest.goneText", "Der persönliche Link ist abgelaufen oder wurde ersetzt. Ihr Gastgeber schickt Ihnen gern einen neuen.", "The personal link has ended or was replaced. Your host will gladly send you a new one."),
        ("guestguide.guest.goneOpen", "Zur Gästemappe", "Open the guest guide"),
        ("guestguide.guest.message", "Hallo {0}, hier ist Ihre persönliche Gästemappe für {1} – Anreise, Schlüssel, WLAN und Tipps: {2}", "Hi {0}, here is your personal guest guide for {1} – getting here, keys, Wi-Fi and tips: {2}"),
    };

    /// <summary>
    /// Every fixed key the visitor sees; the values in PublicTexts follow this order.
    /// </summary>
    public static readonly string[] PublicKeys =
    {
        "guestguide.pub.title", "guestguide.pub.welcome", "guestguide.pub.houseLead",
        "guestguide.pub.chooseUnit", "guestguide.pub.sections", "guestguide.pub.empty",
        "guestguide.pub.back", "guestguide.pub.language", "guestguide.pub.wifi",
        "guestguide.pub.password", "guestguide.pub.copyPassword", "guestguide.pub.noPassword",
        "guestguide.pub.copied", "guestguide.pub.copy", "guestguide.pub.locked",
        "guestguide.pub.wifiQr", "guestguide.pub.checkIn", "guestguide.pub.checkOut",
        "guestguide.pub.yourHost", "guestguide.pub.call", "guestguide.pub.address",
        "guestguide.pub.route", "guestguide.pub.copyAddress", "guestguide.pub.access",
        "guestguide.pub.beforeLeaving", "guestguide.pub.appliances", "guestguide.pub.callHost",
        "guestguide.pub.writeHost", "guestguide.pub.emergency", "guestguide.pub.emergencyText",
        "guestguide.pub.all", "guestguide.pub.website", "guestguide.pub.review",
        "guestguide.pub.bookAgain", "guestguide.pub.bookAgainText", "guestguide.pub.code",
        "guestguide.pub.bookNow",
        "guestguide.card.kicker", "guestguide.card.scan", "guestguide.card.wifi", "guestguide.card.password",
        "guestguide.kind.arrival", "guestguide.kind.apartment", "guestguide.kind.rules",
        "guestguide.kind.help", "guestguide.kind.places", "guestguide.kind.closing", "guestguide.kind.text",
        "guestguide.preset.beaches", "guestguide.preset.shopping", "guestguide.preset.food",
        "guestguide.preset.trips",
        "guestguide.pub.scanHint",
        "guestguide.pub.callName", "guestguide.pub.writeName", "guestguide.pub.switchUnit"
    };

    /// <summary>The guide's own sentences in further languages (values line up with PublicKeys).</summary>
    public static readonly Dictionary<string, string[]> PublicTexts = new()
    {
        ["hr"] = new[] { "Vodič za goste", "Dobro došli", "Sve za vaš boravak – Wi-Fi, kućni red, savjeti i pomoć.", "Vaš smještaj", "Teme", "Vodič za goste upravo se priprema.", "Pregled", "Jezik", "Wi-Fi", "Lozinka", "Kopiraj lozinku", "Bez lozinke", "Kopirano", "Kopiraj", "Nalazi se na kartici u vašem smještaju – skenirajte ondje QR kod.", "Prikaži QR kod za spajanje", "Prijava", "Odjava", "Vaš kontakt", "Nazovi", "Adresa", "Ruta", "Kopiraj adresu", "Ulaz", "Prije odlaska", "Uređaji i savjeti", "Nazovite domaćina", "Poruka domaćinu", "Hitni broj {0}", "Policija, vatrogasci, hitna pomoć", "Sve", "Web stranica", "Je li vam se svidjelo?", "Rezervirajte ponovno izravno", "Sljedeći put rezervirajte izravno kod nas – bez posrednika.", "Vaš kod za stalne goste", "Pošaljite upit", "Vodič za goste", "Skenirajte: Wi-Fi, kućni red i savjeti", "Wi-Fi", "Lozinka", "Dolazak", "Vaš apartman", "Kućni red", "Pomoć i hitni slučajevi", "Savjeti", "Do skorog viđenja", "Informacije", "Plaže", "Kupovina", "Hrana i barovi", "Izleti", "Skenirajte QR kod u svom smještaju kako biste otvorili vodič za goste.", "Nazovite: {0}", "Poruka za: {0}", "Odaberite drugi smještaj" },
        ["sk"] = new[] { "Sprievodca pre hostí", "Vitajte", "Všetko pre váš pobyt – Wi-Fi, domový poriadok, tipy a pomoc.", "Vaše ubytovanie", "Témy", "Sprievodca pre hostí sa práve pripravuje.", "Prehľad", "Jazyk", "Wi-Fi", "Heslo", "Kopírovať heslo", "Bez hesla", "Skopírované", "Kopírovať", "Nájdete ho na karte vo vašom ubytovaní – naskenujte tam QR kód.", "Zobraziť QR kód na pripojenie", "Príchod", "Odchod", "Váš kontakt", "Zavolať", "Adresa", "Trasa", "Kopírovať adresu", "Vstup", "Pred odchodom", "Spotrebiče a tipy", "Zavolať hostiteľovi", "Správa hostiteľovi", "Tiesňové volanie {0}", "Polícia, hasiči, záchranná služba", "Všetko", "Webová stránka", "Páčilo sa vám u nás?", "Rezervujte znova priamo", "Nabudúce rezervujte priamo u nás – bez sprostredkovateľa.", "Váš kód pre stálych hostí", "Poslať dopyt", "Sprievodca pre hostí", "Naskenujte: Wi-Fi, domový poriadok a tipy", "Wi-Fi", "Heslo", "Príchod", "Váš apartmán", "Domový poriadok", "Pomoc a núdzové situácie", "Tipy", "Dovidenia", "Informácie", "Pláže", "Nákupy", "Jedlo a bary", "Výlety", "Naskenujte QR kód vo svojom ubytovaní a otvorte si sprievodcu pre hostí.", "Zavolať: {0}", "Správa pre: {0}", "Vybrať iné ubytovanie" },
        ["es"] = new[] { "Guía para huéspedes", "Bienvenidos", "Todo para su estancia: wifi, normas de la casa, consejos y ayuda.", "Su alojamiento", "Temas", "La guía para huéspedes se está preparando.", "Inicio", "Idioma", "Wifi", "Contraseña", "Copiar contraseña", "Sin contraseña", "Copiado", "Copiar", "Está en la tarjeta de su alojamiento: escanee allí el código QR.", "Mostrar código QR para conectarse", "Entrada", "Salida", "Su contacto", "Llamar", "Dirección", "Cómo llegar", "Copiar dirección", "Acceso", "Antes de irse", "Aparatos y consejos", "Llamar al anfitrión", "Mensaje al anfitrión", "Emergencias {0}", "Policía, bomberos, ambulancia", "Todos", "Sitio web", "¿Le ha gustado?", "Vuelva a reservar directamente", "La próxima vez, reserve directamente con nosotros, sin intermediarios.", "Su código de cliente habitual", "Consultar disponibilidad", "Guía para huéspedes", "Escanee: wifi, normas de la casa y consejos", "Wifi", "Contraseña", "Llegada", "Su apartamento", "Normas de la casa", "Ayuda y emergencias", "Consejos", "Hasta pronto", "Información", "Playas", "Compras", "Comer y beber", "Excursiones", "Escanee el código QR de su alojamiento para abrir su guía.", "Llamar a {0}", "Mensaje a {0}", "Elegir otro alojamiento" },
        ["it"] = new[] { "Guida per gli ospiti", "Benvenuti", "Tutto per il vostro soggiorno: Wi-Fi, regole della casa, consigli e aiuto.", "Il vostro alloggio", "Argomenti", "La guida per gli ospiti è in preparazione.", "Panoramica", "Lingua", "Wi-Fi", "Password", "Copia password", "Senza password", "Copiato", "Copia", "Si trova sulla scheda nel vostro alloggio: scansionate lì il codice QR.", "Mostra il codice QR per connettersi", "Check-in", "Check-out", "Il vostro contatto", "Chiama", "Indirizzo", "Percorso", "Copia indirizzo", "Accesso", "Prima della partenza", "Elettrodomestici e consigli", "Chiama l'host", "Messaggio all'host", "Emergenza {0}", "Polizia, vigili del fuoco, ambulanza", "Tutti", "Sito web", "Vi è piaciuto?", "Prenotate di nuovo direttamente", "La prossima volta prenotate direttamente da noi, senza intermediari.", "Il vostro codice cliente abituale", "Verifica disponibilità", "Guida per gli ospiti", "Scansiona: Wi-Fi, regole della casa e consigli", "Wi-Fi", "Password", "Arrivo", "Il vostro appartamento", "Regole della casa", "Aiuto ed emergenze", "Consigli", "A presto", "Informazioni", "Spiagge", "Shopping", "Cibo e bar", "Escursioni", "Scansionate il codice QR nel vostro alloggio per aprire la guida.", "Chiama {0}", "Messaggio a {0}", "Scegli un altro alloggio" },
        ["fr"] = new[] { "Livret d'accueil", "Bienvenue", "Tout pour votre séjour : Wi-Fi, règlement intérieur, conseils et aide.", "Votre logement", "Rubriques", "Le livret d'accueil est en préparation.", "Accueil", "Langue", "Wi-Fi", "Mot de passe", "Copier le mot de passe", "Sans mot de passe", "Copié", "Copier", "Il figure sur la carte dans votre logement : scannez-y le code QR.", "Afficher le code QR pour se connecter", "Arrivée", "Départ", "Votre contact", "Appeler", "Adresse", "Itinéraire", "Copier l'adresse", "Accès", "Avant de partir", "Équipements et conseils", "Appeler votre hôte", "Écrire à votre hôte", "Urgences {0}", "Police, pompiers, ambulance", "Tous", "Site web", "Votre séjour vous a plu ?", "Réservez à nouveau en direct", "La prochaine fois, réservez directement chez nous, sans intermédiaire.", "Votre code fidélité", "Vérifier les disponibilités", "Livret d'accueil", "Scannez : Wi-Fi, règlement et bons plans", "Wi-Fi", "Mot de passe", "Arrivée", "Votre appartement", "Règlement intérieur", "Aide et urgences", "Bons plans", "À bientôt", "Infos", "Plages", "Courses", "Restaurants et bars", "Excursions", "Scannez le code QR de votre logement pour ouvrir votre livret d'accueil.", "Appeler {0}", "Message à {0}", "Choisir un autre logement" },
        ["nl"] = new[] { "Gastenmap", "Welkom", "Alles voor uw verblijf – wifi, huisregels, tips en hulp.", "Uw accommodatie", "Onderwerpen", "De gastenmap wordt voorbereid.", "Overzicht", "Taal", "Wifi", "Wachtwoord", "Wachtwoord kopiëren", "Zonder wachtwoord", "Gekopieerd", "Kopiëren", "Staat op de kaart in uw accommodatie – scan daar de QR-code.", "QR-code tonen om te verbinden", "Inchecken", "Uitchecken", "Uw contactpersoon", "Bellen", "Adres", "Route", "Adres kopiëren", "Toegang", "Voor vertrek", "Apparaten en tips", "Gastheer bellen", "Bericht aan de gastheer", "Noodnummer {0}", "Politie, brandweer, ambulance", "Alle", "Website", "Heeft u genoten?", "Direct opnieuw boeken", "Boek de volgende keer direct bij ons – zonder tussenpersoon.", "Uw vaste-gastcode", "Beschikbaarheid bekijken", "Gastenmap", "Scan: wifi, huisregels en tips", "Wifi", "Wachtwoord", "Aankomst", "Uw appartement", "Huisregels", "Hulp en noodgevallen", "Tips", "Tot ziens", "Info", "Stranden", "Winkelen", "Eten en drinken", "Uitstapjes", "Scan de QR-code in uw accommodatie om uw gastenmap te openen.", "{0} bellen", "Bericht aan {0}", "Andere accommodatie kiezen" },
        ["pl"] = new[] { "Przewodnik dla gości", "Witamy", "Wszystko na czas pobytu – Wi-Fi, regulamin, wskazówki i pomoc.", "Zakwaterowanie", "Tematy", "Przewodnik dla gości jest w przygotowaniu.", "Przegląd", "Język", "Wi-Fi", "Hasło", "Kopiuj hasło", "Bez hasła", "Skopiowano", "Kopiuj", "Znajduje się na karcie w miejscu zakwaterowania – zeskanuj tam kod QR.", "Pokaż kod QR do połączenia", "Zameldowanie", "Wymeldowanie", "Kontakt", "Zadzwoń", "Adres", "Trasa", "Kopiuj adres", "Wejście", "Przed wyjazdem", "Urządzenia i wskazówki", "Zadzwoń do gospodarza", "Wiadomość do gospodarza", "Numer alarmowy {0}", "Policja, straż pożarna, pogotowie", "Wszystkie", "Strona internetowa", "Podobało się?", "Zarezerwuj ponownie bezpośrednio", "Następnym razem zarezerwuj bezpośrednio u nas – bez pośredników.", "Kod stałego gościa", "Sprawdź dostępność", "Przewodnik dla gości", "Zeskanuj: Wi-Fi, regulamin i wskazówki", "Wi-Fi", "Hasło", "Przyjazd", "Twój apartament", "Regulamin", "Pomoc i nagłe wypadki", "Wskazówki", "Do zobaczenia", "Informacje", "Plaże", "Zakupy", "Jedzenie i bary", "Wycieczki", "Zeskanuj kod QR w miejscu zakwaterowania, aby otworzyć przewodnik.", "Zadzwoń: {0}", "Wiadomość do: {0}", "Wybierz inne zakwaterowanie" },
    };

    /// <summary>The guest page's and its WhatsApp message's own sentences per language.</summary>
    public static readonly Dictionary<string, Dictionary<string, string>> GuestPublic = new()
    {
        ["hr"] = new()
        {
            ["guestguide.guest.hello"] = "Dobro došli, {0}!",
            ["guestguide.guest.steps"] = "Vaši koraci",
            ["guestguide.guest.countdown"] = "Još {0} dana do dolaska",
            ["guestguide.guest.tomorrow"] = "Sutra je dan dolaska!",
            ["guestguide.guest.today"] = "Danas je dan vašeg dolaska – dobro došli!",
            ["guestguide.guest.during"] = "Drago nam je da ste tu! Odlazak {0}",
            ["guestguide.guest.lastDay"] = "Danas je dan odlaska – sretan put!",
            ["guestguide.guest.after"] = "Hvala na posjetu!",
            ["guestguide.guest.step.travel"] = "Dolazak",
            ["guestguide.guest.checkInFrom"] = "Prijava od {0}",
            ["guestguide.guest.step.arrivalTime"] = "Javite nam vrijeme dolaska",
            ["guestguide.guest.arrivalTimeText"] = "Kada otprilike stižete? Tako vas možemo mirno dočekati.",
            ["guestguide.guest.time"] = "Vrijeme",
            ["guestguide.guest.tell"] = "Pošalji",
            ["guestguide.guest.change"] = "Promijeni",
            ["guestguide.guest.told"] = "Stižete oko {0} – hvala!",
            ["guestguide.guest.thanks"] = "Hvala, primljeno!",
            ["guestguide.guest.badTime"] = "Molimo odaberite vrijeme.",
            ["guestguide.guest.step.checkin"] = "Prijava",
            ["guestguide.guest.checkinText"] = "Molimo unaprijed upišite podatke svih putnika – tako štedite vrijeme pri dolasku.",
            ["guestguide.guest.checkinNow"] = "Prijavite se online",
            ["guestguide.guest.checkinDone"] = "Online prijava obavljena – hvala!",
            ["guestguide.guest.checkinChange"] = "Pogledajte ili promijenite podatke",
            ["guestguide.guest.step.keys"] = "Preuzimanje ključeva",
            ["guestguide.guest.secretFrom"] = "Prikazuje se ovdje od {0} (dan prije dolaska).",
            ["guestguide.guest.step.stay"] = "Tijekom boravka",
            ["guestguide.guest.allGuide"] = "Sve u vodiču za goste",
            ["guestguide.guest.step.departure"] = "Odlazak",
            ["guestguide.guest.checkOutUntil"] = "Odjava do {0}",
            ["guestguide.guest.goneTitle"] = "Ova se poveznica (više) ne otvara",
            ["guestguide.guest.goneText"] = "Osobna poveznica je istekla ili je zamijenjena. Vaš domaćin rado će vam poslati novu.",
            ["guestguide.guest.goneOpen"] = "Otvori vodič za goste",
            ["guestguide.guest.message"] = "Pozdrav {0}, ovo je vaš osobni vodič za goste za {1} – dolazak, ključevi, Wi-Fi i savjeti: {2}",
    },
        ["sk"] = new()
        {
            ["guestguide.guest.hello"] = "Vitajte, {0}!",
            ["guestguide.guest.steps"] = "Vaše kroky",
            ["guestguide.guest.countdown"] = "Ešte {0} dní do príchodu",
            ["guestguide.guest.tomorrow"] = "Zajtra je deň príchodu!",
            ["guestguide.guest.today"] = "Dnes je deň vášho príchodu – vitajte!",
            ["guestguide.guest.during"] = "Sme radi, že ste tu! Odchod {0}",
            ["guestguide.guest.lastDay"] = "Dnes je deň odchodu – šťastnú cestu!",
            ["guestguide.guest.after"] = "Ďakujeme za návštevu!",
            ["guestguide.guest.step.travel"] = "Príchod",
            ["guestguide.guest.checkInFrom"] = "Check-in od {0}",
            ["guestguide.guest.step.arrivalTime"] = "Oznámte čas príchodu",
            ["guestguide.guest.arrivalTimeText"] = "Kedy približne prídete? Tak vás môžeme v pokoji privítať.",
            ["guestguide.guest.time"] = "Čas",
            ["guestguide.guest.tell"] = "Odoslať",
            ["guestguide.guest.change"] = "Zmeniť",
            ["guestguide.guest.told"] = "Prídete okolo {0} – ďakujeme!",
            ["guestguide.guest.thanks"] = "Ďakujeme, prijaté!",
            ["guestguide.guest.badTime"] = "Vyberte, prosím, čas.",
            ["guestguide.guest.step.checkin"] = "Check-in",
            ["guestguide.guest.checkinText"] = "Vyplňte, prosím, vopred údaje všetkých cestujúcich – ušetríte čas pri príchode.",
            ["guestguide.guest.checkinNow"] = "Prihlásiť sa online",
            ["guestguide.guest.checkinDone"] = "Online check-in hotový – ďakujeme!",
            ["guestguide.guest.checkinChange"] = "Zobraziť alebo zmeniť údaje",
            ["guestguide.guest.step.keys"] = "Odovzdanie kľúčov",
            ["guestguide.guest.secretFrom"] = "Zobrazí sa tu od {0} (deň pred príchodom).",
            ["guestguide.guest.step.stay"] = "Počas pobytu",
            ["guestguide.guest.allGuide"] = "Všetko v sprievodcovi pre hostí",
            ["guestguide.guest.step.departure"] = "Odchod",
            ["guestguide.guest.checkOutUntil"] = "Check-out do {0}",
            ["guestguide.guest.goneTitle"] = "Tento odkaz sa (už) neotvorí",
            ["guestguide.guest.goneText"] = "Osobný odkaz vypršal alebo bol nahradený. Váš hostiteľ vám rád pošle nový.",
            ["guestguide.guest.goneOpen"] = "Otvoriť sprievodcu pre hostí",
            ["guestguide.guest.message"] = "Dobrý deň {0}, tu je váš osobný sprievodca pre hostí pre {1} – príchod, kľúče, Wi-Fi a tipy: {2}",
    },
        ["es"] = new()
        {
            ["guestguide.guest.hello"] = "¡Bienvenido/a, {0}!",
            ["guestguide.guest.steps"] = "Sus pasos",
            ["guestguide.guest.countdown"] = "Faltan {0} días para su llegada",
            ["guestguide.guest.tomorrow"] = "¡Mañana es el día!",
            ["guestguide.guest.today"] = "Hoy es el día de su llegada – ¡bienvenido/a!",
            ["guestguide.guest.during"] = "¡Qué bien tenerle aquí! Salida el {0}",
            ["guestguide.guest.lastDay"] = "Hoy es el día de salida – ¡buen viaje!",
            ["guestguide.guest.after"] = "¡Gracias por su visita!",
            ["guestguide.guest.step.travel"] = "Cómo llegar",
            ["guestguide.guest.checkInFrom"] = "Check-in a partir de las {0}",
            ["guestguide.guest.step.arrivalTime"] = "Indíquenos su hora de llegada",
            ["guestguide.guest.arrivalTimeText"] = "¿A qué hora llegará aproximadamente? Así podremos recibirle con calma.",
            ["guestguide.guest.time"] = "Hora",
            ["guestguide.guest.tell"] = "Enviar",
            ["guestguide.guest.change"] = "Cambiar",
            ["guestguide.guest.told"] = "Llega hacia las {0} – ¡gracias!",
            ["guestguide.guest.thanks"] = "¡Gracias, recibido!",
            ["guestguide.guest.badTime"] = "Elija una hora, por favor.",
            ["guestguide.guest.step.checkin"] = "Check-in",
            ["guestguide.guest.checkinText"] = "Por favor, introduzca antes los datos de todos los viajeros – así ahorrará tiempo a la llegada.",
            ["guestguide.guest.checkinNow"] = "Hacer el check-in online",
            ["guestguide.guest.checkinDone"] = "Check-in online hecho – ¡gracias!",
            ["guestguide.guest.checkinChange"] = "Ver o cambiar los datos",
            ["guestguide.guest.step.keys"] = "Entrega de llaves",
            ["guestguide.guest.secretFrom"] = "Aparecerá aquí a partir del {0} (el día antes de la llegada).",
            ["guestguide.guest.step.stay"] = "Durante su estancia",
            ["guestguide.guest.allGuide"] = "Todo en la guía del huésped",
            ["guestguide.guest.step.departure"] = "Salida",
            ["guestguide.guest.checkOutUntil"] = "Check-out hasta las {0}",
            ["guestguide.guest.goneTitle"] = "Este enlace ya no se abre",
            ["guestguide.guest.goneText"] = "El enlace personal ha caducado o ha sido sustituido. Su anfitrión le enviará uno nuevo con gusto.",
            ["guestguide.guest.goneOpen"] = "Abrir la guía del huésped",
            ["guestguide.guest.message"] = "Hola {0}, aquí tiene su guía personal del huésped para {1} – llegada, llaves, Wi-Fi y consejos: {2}",
    },
        ["it"] = new()
        {
            ["guestguide.guest.hello"] = "Benvenuto/a, {0}!",
            ["guestguide.guest.steps"] = "I vostri passi",
            ["guestguide.guest.countdown"] = "Ancora {0} giorni all'arrivo",
            ["guestguide.guest.tomorrow"] = "Domani si parte!",
            ["guestguide.guest.today"] = "Oggi è il giorno del vostro arrivo – benvenuti!",
            ["guestguide.guest.during"] = "Che bello avervi qui! Partenza il {0}",
            ["guestguide.guest.lastDay"] = "Oggi è il giorno della partenza – buon viaggio!",
            ["guestguide.guest.after"] = "Grazie per la visita!",
            ["guestguide.guest.step.travel"] = "Come arrivare",
            ["guestguide.guest.checkInFrom"] = "Check-in dalle {0}",
            ["guestguide.guest.step.arrivalTime"] = "Comunicateci l'orario di arrivo",
            ["guestguide.guest.arrivalTimeText"] = "A che ora arriverete circa? Così possiamo accogliervi con calma.",
            ["guestguide.guest.time"] = "Orario",
            ["guestguide.guest.tell"] = "Invia",
            ["guestguide.guest.change"] = "Modifica",
            ["guestguide.guest.told"] = "Arrivate verso le {0} – grazie!",
            ["guestguide.guest.thanks"] = "Grazie, ricevuto!",
            ["guestguide.guest.badTime"] = "Scegliete un orario, per favore.",
            ["guestguide.guest.step.checkin"] = "Check-in",
            ["guestguide.guest.checkinText"] = "Inserite in anticipo i dati di tutti i viaggiatori – risparmierete tempo all'arrivo.",
            ["guestguide.guest.checkinNow"] = "Fare il check-in online",
            ["guestguide.guest.checkinDone"] = "Check-in online fatto – grazie!",
            ["guestguide.guest.checkinChange"] = "Vedere o modificare i dati",
            ["guestguide.guest.step.keys"] = "Consegna delle chiavi",
            ["guestguide.guest.secretFrom"] = "Compare qui dal {0} (il giorno prima dell'arrivo).",
            ["guestguide.guest.step.stay"] = "Durante il soggiorno",
            ["guestguide.guest.allGuide"] = "Tutto nella guida per gli ospiti",
            ["guestguide.guest.step.departure"] = "Partenza",
            ["guestguide.guest.checkOutUntil"] = "Check-out entro le {0}",
            ["guestguide.guest.goneTitle"] = "Questo link non si apre (più)",
            ["guestguide.guest.goneText"] = "Il link personale è scaduto o è stato sostituito. Il vostro host ve ne invierà volentieri uno nuovo.",
            ["guestguide.guest.goneOpen"] = "Apri la guida per gli ospiti",
            ["guestguide.guest.message"] = "Ciao {0}, ecco la tua guida personale per {1} – arrivo, chiavi, Wi-Fi e consigli: {2}",
    },
        ["fr"] = new()
        {
            ["guestguide.guest.hello"] = "Bienvenue, {0} !",
            ["guestguide.guest.steps"] = "Vos étapes",
            ["guestguide.guest.countdown"] = "Encore {0} jours avant votre arrivée",
            ["guestguide.guest.tomorrow"] = "C'est demain !",
            ["guestguide.guest.today"] = "C'est aujourd'hui le jour de votre arrivée – bienvenue !",
            ["guestguide.guest.during"] = "Ravis de vous accueillir ! Départ le {0}",
            ["guestguide.guest.lastDay"] = "C'est aujourd'hui le jour du départ – bon retour !",
            ["guestguide.guest.after"] = "Merci de votre séjour !",
            ["guestguide.guest.step.travel"] = "Venir chez nous",
            ["guestguide.guest.checkInFrom"] = "Arrivée à partir de {0}",
            ["guestguide.guest.step.arrivalTime"] = "Indiquez votre heure d'arrivée",
            ["guestguide.guest.arrivalTimeText"] = "Vers quelle heure arriverez-vous ? Nous pourrons ainsi vous accueillir en toute tranquillité.",
            ["guestguide.guest.time"] = "Heure",
            ["guestguide.guest.tell"] = "Envoyer",
            ["guestguide.guest.change"] = "Modifier",
            ["guestguide.guest.told"] = "Vous arrivez vers {0} – merci !",
            ["guestguide.guest.thanks"] = "Merci, bien reçu !",
            ["guestguide.guest.badTime"] = "Veuillez choisir une heure.",
            ["guestguide.guest.step.checkin"] = "Enregistrement",
            ["guestguide.guest.checkinText"] = "Merci de saisir à l'avance les données de tous les voyageurs – vous gagnerez du temps à l'arrivée.",
            ["guestguide.guest.checkinNow"] = "S'enregistrer en ligne",
            ["guestguide.guest.checkinDone"] = "Enregistrement en ligne fait – merci !",
            ["guestguide.guest.checkinChange"] = "Voir ou modifier les données",
            ["guestguide.guest.step.keys"] = "Remise des clés",
            ["guestguide.guest.secretFrom"] = "Affiché ici à partir du {0} (la veille de l'arrivée).",
            ["guestguide.guest.step.stay"] = "Pendant votre séjour",
            ["guestguide.guest.allGuide"] = "Tout dans le livret d'accueil",
            ["guestguide.guest.step.departure"] = "Départ",
            ["guestguide.guest.checkOutUntil"] = "Départ avant {0}",
            ["guestguide.guest.goneTitle"] = "Ce lien ne s'ouvre plus",
            ["guestguide.guest.goneText"] = "Le lien personnel a expiré ou a été remplacé. Votre hôte vous en enverra volontiers un nouveau.",
            ["guestguide.guest.goneOpen"] = "Ouvrir le livret d'accueil",
            ["guestguide.guest.message"] = "Bonjour {0}, voici votre livret d'accueil personnel pour {1} – arrivée, clés, Wi-Fi et conseils : {2}",
    },
        ["nl"] = new()
        {
            ["guestguide.guest.hello"] = "Welkom, {0}!",
            ["guestguide.guest.steps"] = "Uw stappen",
            ["guestguide.guest.countdown"] = "Nog {0} dagen tot aankomst",
            ["guestguide.guest.tomorrow"] = "Morgen is het zover!",
            ["guestguide.guest.today"] = "Vandaag is uw aankomstdag – welkom!",
            ["guestguide.guest.during"] = "Fijn dat u er bent! Vertrek op {0}",
            ["guestguide.guest.lastDay"] = "Vandaag is vertrekdag – goede reis!",
            ["guestguide.guest.after"] = "Bedankt voor uw bezoek!",
            ["guestguide.guest.step.travel"] = "Aankomst",
            ["guestguide.guest.checkInFrom"] = "Inchecken vanaf {0}",
            ["guestguide.guest.step.arrivalTime"] = "Laat uw aankomsttijd weten",
            ["guestguide.guest.arrivalTimeText"] = "Hoe laat komt u ongeveer aan? Dan kunnen we u rustig ontvangen.",
            ["guestguide.guest.time"] = "Tijd",
            ["guestguide.guest.tell"] = "Versturen",
            ["guestguide.guest.change"] = "Wijzigen",
            ["guestguide.guest.told"] = "U komt rond {0} aan – bedankt!",
            ["guestguide.guest.thanks"] = "Bedankt, ontvangen!",
            ["guestguide.guest.badTime"] = "Kies een tijd.",
            ["guestguide.guest.step.checkin"] = "Inchecken",
            ["guestguide.guest.checkinText"] = "Vul vooraf de gegevens van alle reizigers in – dat scheelt tijd bij aankomst.",
            ["guestguide.guest.checkinNow"] = "Nu online inchecken",
            ["guestguide.guest.checkinDone"] = "Online inchecken gedaan – bedankt!",
            ["guestguide.guest.checkinChange"] = "Gegevens bekijken of wijzigen",
            ["guestguide.guest.step.keys"] = "Sleuteloverdracht",
            ["guestguide.guest.secretFrom"] = "Staat hier vanaf {0} (de dag voor aankomst).",
            ["guestguide.guest.step.stay"] = "Tijdens uw verblijf",
            ["guestguide.guest.allGuide"] = "Alles in de gastenmap",
            ["guestguide.guest.step.departure"] = "Vertrek",
            ["guestguide.guest.checkOutUntil"] = "Uitchecken vóór {0}",
            ["guestguide.guest.goneTitle"] = "Deze link opent niet (meer)",
            ["guestguide.guest.goneText"] = "De persoonlijke link is verlopen of vervangen. Uw gastheer stuurt u graag een nieuwe.",
            ["guestguide.guest.goneOpen"] = "Gastenmap openen",
            ["guestguide.guest.message"] = "Hallo {0}, hier is uw persoonlijke gastenmap voor {1} – aankomst, sleutels, wifi en tips: {2}",
    },
        ["pl"] = new()
        {
            ["guestguide.guest.hello"] = "Witamy, {0}!",
            ["guestguide.guest.steps"] = "Twoje kroki",
            ["guestguide.guest.countdown"] = "Jeszcze {0} dni do przyjazdu",
            ["guestguide.guest.tomorrow"] = "Jutro przyjazd!",
            ["guestguide.guest.today"] = "Dziś jest dzień przyjazdu – witamy!",
            ["guestguide.guest.during"] = "Cieszymy się, że jesteś! Wyjazd {0}",
            ["guestguide.guest.lastDay"] = "Dziś jest dzień wyjazdu – szczęśliwej podróży!",
            ["guestguide.guest.after"] = "Dziękujemy za pobyt!",
            ["guestguide.guest.step.travel"] = "Dojazd",
            ["guestguide.guest.checkInFrom"] = "Zameldowanie od {0}",
            ["guestguide.guest.step.arrivalTime"] = "Podaj godzinę przyjazdu",
            ["guestguide.guest.arrivalTimeText"] = "O której mniej więcej przyjedziesz? Wtedy spokojnie Cię przywitamy.",
            ["guestguide.guest.time"] = "Godzina",
            ["guestguide.guest.tell"] = "Wyślij",
            ["guestguide.guest.change"] = "Zmień",
            ["guestguide.guest.told"] = "Przyjeżdżasz około {0} – dziękujemy!",
            ["guestguide.guest.thanks"] = "Dziękujemy, otrzymano!",
            ["guestguide.guest.badTime"] = "Wybierz godzinę.",
            ["guestguide.guest.step.checkin"] = "Zameldowanie",
            ["guestguide.guest.checkinText"] = "Prosimy wcześniej wpisać dane wszystkich podróżnych – to oszczędza czas przy przyjeździe.",
            ["guestguide.guest.checkinNow"] = "Zamelduj się online",
            ["guestguide.guest.checkinDone"] = "Zameldowanie online gotowe – dziękujemy!",
            ["guestguide.guest.checkinChange"] = "Zobacz lub zmień dane",
            ["guestguide.guest.step.keys"] = "Przekazanie kluczy",
            ["guestguide.guest.secretFrom"] = "Pojawi się tutaj od {0} (dzień przed przyjazdem).",
            ["guestguide.guest.step.stay"] = "Podczas pobytu",
            ["guestguide.guest.allGuide"] = "Wszystko w przewodniku dla gości",
            ["guestguide.guest.step.departure"] = "Wyjazd",
            ["guestguide.guest.checkOutUntil"] = "Wymeldowanie do {0}",
            ["guestguide.guest.goneTitle"] = "Ten link (już) się nie otwiera",
            ["guestguide.guest.goneText"] = "Osobisty link wygasł lub został zastąpiony. Gospodarz chętnie wyśle Ci nowy.",
            ["guestguide.guest.goneOpen"] = "Otwórz przewodnik dla gości",
            ["guestguide.guest.message"] = "Cześć {0}, oto Twój osobisty przewodnik dla gości dla {1} – dojazd, klucze, Wi-Fi i wskazówki: {2}",
    },
    };

    /// <summary>
    /// Cache behind Lookup, mapping each key to its German and English text. It stays null until
    /// the first read of Lookup, which fills it once from All. Nothing in this class resets it, so
    /// later reads cost one dictionary access.
    /// </summary>
    private static Dictionary<string, (string De, string En)>? _lookup;
    /// <summary>
    /// Cache behind All, holding the joined rows in BaseRows, GuestRows, GuestPublicRows order.
    /// Every read of All after the first returns this same array instance rather than a new one.
    /// </summary>
    private static (string Key, string De, string En)[]? _all;
    /// <summary>
    /// Cache behind PublicTables: one merged key-to-text map per further language code such as
    /// "hr". It holds only the languages that have an entry in PublicTexts.
    /// </summary>
    private static Dictionary<string, Dictionary<string, string>>? _publicTables;

    /// <summary>
    /// Hands the builder one dictionary per language: German and English built from All, then one
    /// for each further language from PublicTables. Building the German dictionary fills _all, and
    /// walking PublicTables fills _publicTables, so later Text calls reuse both caches. A duplicate
    /// key in All makes the German ToDictionary throw before any language has been passed to the
    /// builder. The further-language dictionaries hold only the guest-facing keys (those in
    /// PublicKeys plus the guest.* keys). Every other key has a German and an English text only.
    /// </summary>
    public static void Register(IPluginBuilder b)
    {
        // The German rows are the source text; English is registered beside them.
        b.Strings("de", All.ToDictionary(r => r.Key, r => r.De));
        // Built from the same rows as the German dictionary, so both languages always carry
        // exactly the same key set. For example, "guestguide.admin.save" maps to "Save" here and
        // to "Speichern" in the German dictionary.
        b.Strings("en", All.ToDictionary(r => r.Key, r => r.En));
        // The guest-facing texts in the further languages are registered too.
        foreach (var (loc, table) in PublicTables) b.Strings(loc, table);
    }

    /// <summary>Whether a key has a fixed text at all.</summary>
    public static bool Has(string key) => Lookup.ContainsKey(key);

    /// <summary>
    /// Key-to-(De, En) index used by Has and Text, built lazily from All. For example,
    /// "guestguide.pub.back" maps to ("Übersicht", "Overview"). A key found only in a
    /// further-language table and not in All is absent here. However, every key in PublicKeys and
    /// GuestPublic also has a row in All.
    /// </summary>
    private static Dictionary<string, (string De, string En)> Lookup =>
        _lookup ??= All.ToDictionary(r => r.Key, r => (r.De, r.En));

    /// <summary>A guide text in the given language (German for de, else the language's own text, else English, else the key).</summary>
    public static string Text(string locale, string key)
    {
        // Reduces the locale to its lower-case language part, so "de-AT" becomes "de" and "EN-gb"
        // becomes "en". A null locale becomes "", and splitting "" yields one empty element, so
        // lang is "". That matches no table, and the result is then English or the key. Only '-'
        // splits the locale: "hr_HR" stays "hr_hr", matches no table, and also falls back to
        // English.
        var lang = (locale ?? "").Split('-')[0].ToLowerInvariant();
        // German is the source text: a translation (e.g. the English one) may never replace it.
        if (lang == "de" && Lookup.TryGetValue(key, out var g)) return g.De;
        // Further languages are checked only after German. For example, "hr" with
        // "guestguide.pub.back" returns "Pregled". If the language has a table but not the key
        // (any admin text, e.g. "guestguide.admin.save"), the lookup falls through to English.
        // "en" has no table here, so English texts always come from the next line. A "de" request
        // whose key is missing from Lookup also passes through here, finds no "de" table, and ends
        // at the next line.
        if (PublicTables.TryGetValue(lang, out var map) && map.TryGetValue(key, out var t)) return t;
        // Final fallback: the English text if the key is known, otherwise the key string itself.
        // The result is therefore never null. For example, an unknown "guestguide.xyz" is returned
        // unchanged as "guestguide.xyz".
        return Lookup.TryGetValue(key, out var v) ? v.En : key;
    }

    /// <summary>
    /// The single joined row list that Register and Lookup read, in BaseRows, GuestRows,
    /// GuestPublicRows order. It is built once and cached in _all.
    /// </summary>
    public static (string Key, string De, string En)[] All =>
        _all ??= BaseRows.Concat(GuestRows).Concat(GuestPublicRows).ToArray();

    /// <summary>
    /// For each language in PublicTexts, pairs every PublicKeys entry with its index and keeps only
    /// the indexes inside that language's array. Each kept key then takes the value at the same
    /// index; for example, in "hr", index 28 "guestguide.pub.emergency" takes "Hitni broj {0}". A
    /// shorter array drops its trailing keys, which Text then serves in English. Values beyond the
    /// length of PublicKeys are ignored. The GuestPublic entries for the same code are appended to
    /// the result. ToDictionary throws if a key appears in both sources. A language present only in
    /// GuestPublic is never included, since the outer loop runs over PublicTexts.
    /// </summary>
    private static Dictionary<string, Dictionary<string, string>> PublicTables =>
        _publicTables ??= PublicTexts.ToDictionary(
            kv => kv.Key,
            kv => PublicKeys.Select((k, i) => (k, i)).Where(x => x.i < kv.Value.Length)
                .Select(x => (x.k, kv.Value[x.i]))
                .Concat(GuestPublic.TryGetValue(kv.Key, out var gp)
                    ? gp.Select(p => (p.Key, p.Value))
                    : Enumerable.Empty<(string, string)>())
                .ToDictionary(x => x.Item1, x => x.Item2));
}
