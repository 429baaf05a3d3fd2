/*
 * Builds the fixed list of sample-text presets that the preset hooks of MainViewModel work with.
 * Each entry gets an Id, a group label and a display name taken from _localizationService, a
 * sample text, and the coverage ranges that GetCoverageRangesForPreset returns for its Id. The
 * list begins with one entry that has the custom Id and no sample text, followed by language
 * presets, then Unicode block presets in four groups, then Asian scripts. When a non-custom entry
 * is selected, OnSelectedSampleTextPresetChanged copies its SampleText into SampleText and writes
 * its Id to _settings.SampleTextPresetId.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using FontWerk.Models;
using FontWerk.Services;
using Microsoft.Extensions.Logging;

namespace FontWerk.ViewModels;

public partial class MainViewModel : ObservableObject {
  /// <summary>
  /// Creates new preset objects on every call, and the localization lookups run again each time.
  /// The display and group names are resolved once, when this method runs; each preset then holds
  /// plain strings. Entry order follows the array literal, so the custom entry is always at index
  /// 0. Changing an Id here changes the value that OnSelectedSampleTextPresetChanged writes to
  /// _settings.SampleTextPresetId whenever that preset is selected.
  /// </summary>
  private IReadOnlyList<SampleTextPreset> CreateSampleTextPresets() {
    // Local helper that fills in every field a non-custom preset needs, so that each row below
    // only lists its Id, group, localization key, second text and sample text. It captures
    // _localizationService and calls GetCoverageRangesForPreset, so both must be ready before
    // CreateSampleTextPresets is called. For example, Preset("language-english", practiceGroup,
    // "SampleText.Language.English", "Englisch", ...) yields Id "language-english", the practice
    // group label, the display name returned by GetString for that key and "Englisch", the given
    // text, and the ranges returned for "language-english".
    SampleTextPreset Preset(string id, string groupName, string displayKey, string displayFallback, string sampleText) {
      // RequiredRanges is looked up by the same id string that is stored as Id, so a preset and
      // its coverage ranges stay matched only while both use the same spelling.
      // GetCoverageRangesForPreset runs once for each preset built here, at the point the list is
      // created, not when a preset is selected.
      return new SampleTextPreset {
        Id = id,
        GroupName = groupName,
        DisplayName = _localizationService.GetString(displayKey, displayFallback),
        SampleText = sampleText,
        RequiredRanges = GetCoverageRangesForPreset(id)
      };
    }

    // Each group label is looked up once, and that same string is passed to every preset in its
    // group, so all entries of one group carry identical GroupName text. This label is used only
    // by the custom entry at the top of the array.
    var generalGroup = _localizationService.GetString("SampleText.Group.General", "Allgemein");
    // Used for the first block of presets, from "latin-basic" through the "language-..." entries.
    // Several of these share a sample text but have different Ids, such as "turkish" and
    // "language-turkish-language". Switching between two such entries leaves SampleText unchanged,
    // so OnSampleTextChanged does not run. OnSelectedSampleTextPresetChanged still stores the new
    // Id and saves the settings.
    var practiceGroup = _localizationService.GetString("SampleText.Group.Practice", "Praxis / Sprache");
    // Label for the presets whose Ids start with "unicode-", from Basic Latin through Glagolitic
    // in the array.
    var unicodeEuropeGroup = _localizationService.GetString("SampleText.Group.UnicodeEurope", "Unicode: Europa");
    // The variable name and the localization key differ here; the key
    // "SampleText.Group.TypographySymbols" and its German text decide what the user sees. The
    // label covers the punctuation, currency, arrow, math, box-drawing, shape, symbol and dingbat
    // presets.
    var unicodeTechnicalGroup = _localizationService.GetString("SampleText.Group.TypographySymbols", "Unicode: Typografie & Symbole");
    // Label for the IPA, phonetic, modifier-letter and combining-mark presets. Their sample texts
    // pair base letters or symbols with combining marks, so they exercise how a font positions
    // marks as well as whether it has the glyphs.
    var unicodeSpecialGroup = _localizationService.GetString("SampleText.Group.PhoneticsSpecial", "Unicode: Phonetik & Sonderzeichen");
    // Label for the last three entries: Hiragana, Katakana and the CJK ideograph sample.
    var unicodeAsianGroup = _localizationService.GetString("SampleText.Group.Asian", "Unicode: Asien / CJK");

    // The array is implicitly typed as SampleTextPreset[] and returned through the read-only list
    // interface. Its order is the order of the returned list: the custom entry first, then the
    // practice group, then the Unicode groups in the order they appear below.
    return new[] {
      new SampleTextPreset {
        // This Id is SampleTextPreset.CustomId, the same value OnSampleTextChanged writes to the
        // settings when no preset is selected. The entry sets no SampleText and no RequiredRanges.
        // For a preset whose IsCustom is true, OnSelectedSampleTextPresetChanged keeps the current
        // text instead of copying SampleText, so an empty text on the custom entry never replaces
        // what the user typed.
        Id = SampleTextPreset.CustomId,
        GroupName = generalGroup,
        DisplayName = _localizationService.GetString("SampleText.Custom", "Benutzerdefiniert")
      },

      Preset("latin-basic", practiceGroup, "SampleText.LatinBasic", "Lateinisch Basis", "ABCDEFGHIJKLMNOPQRSTUVWXYZ\nabcdefghijklmnopqrstuvwxyz\n0123456789 !?.,:;()[]{}"),
      Preset("western-europe", practiceGroup, "SampleText.WesternEurope", "Deutsch / Westeuropa", "Franz jagt im komplett verwahrlosten Taxi quer durch Bayern.\nÄÖÜ äöü ß ÉÈÊË ÀÂÆ Ç ÎÏ Ñ ÓÔŒ ÙÛÜ Ÿ 0123456789"),
      Preset("latin-extended", practiceGroup, "SampleText.LatinExtended", "Lateinisch erweitert", "ĀĂĄ ĆĈĊČ ĎĐ ĒĔĖĘĚ ĜĞĠĢ ĤĦ ĨĪĬĮİ Ĵ Ķ ĹĻĽŁ ŃŅŇ ŌŎŐ ŔŖŘ ŚŜŞŠ ŢŤŦ ŨŪŬŮŰŲ Ŵ Ŷ ŹŻŽ"),
      Preset("greek", practiceGroup, "SampleText.Greek", "Griechisch", "ΑΒΓΔΕΖΗΘΙΚΛΜΝΞΟΠΡΣΤΥΦΧΨΩ\nαβγδεζηθικλμνξοπρστυφχψω\nΆΈΉΊΌΎΏ άέήίόύώ ϊϋΐΰ"),
      Preset("cyrillic", practiceGroup, "SampleText.Cyrillic", "Kyrillisch", "АБВГДЕЁЖЗИЙКЛМНОПРСТУФХЦЧШЩЪЫЬЭЮЯ\nабвгдеёжзийклмнопрстуфхцчшщъыьэюя"),
      Preset("turkish", practiceGroup, "SampleText.Turkish", "Türkisch", "ABCÇDEFGĞHIİJKLMNOÖPRSŞTUÜVYZ\nabcçdefgğhıijklmnoöprsştuüvyz"),
      Preset("polish-central-europe", practiceGroup, "SampleText.PolishCentralEurope", "Polnisch / Mitteleuropa", "AĄBCĆDEĘFGHIJKLŁMNŃOÓPRSŚTUWYZŹŻ\naąbcćdeęfghijklłmnńoóprsśtuwyzźż"),
      Preset("language-albanian", practiceGroup, "SampleText.Language.Albanian", "Albanisch", "ABCÇDEËFGHIJKLMNOPQRSŠTUVXYZ\nabcçdeëfghijklmnopqrsštuvxyz"),
      Preset("language-basque", practiceGroup, "SampleText.Language.Basque", "Baskisch", "ABCDEFGHIJKLMNOPQRSTUVWXYZ Ñ Ü\nabcdefghijklmnopqrstuvwxyz ñ ü\nKaixo, Euskal Herria. Zuriñe, Iñaki, Etxeberria."),
      Preset("language-belarusian", practiceGroup, "SampleText.Language.Belarusian", "Belarussisch", "АБВГДЕЁЖЗІЙКЛМНОПРСТУЎФХЦЧШЫЬЭЮЯ\nабвгдеёжзійклмнопрстуўфхцчшыьэюя"),
      Preset("language-bosnian-latin", practiceGroup, "SampleText.Language.BosnianLatin", "Bosnisch (Lateinisch)", "ABCČĆDĐEFGHIJKLMNOPRSŠTUVZŽ\nabcčćdđefghijklmnoprsštuvzž"),
      Preset("language-breton", practiceGroup, "SampleText.Language.Breton", "Bretonisch", "ABCʼDEFGHIJKLMNOPRSTUVWYZ Ñ Ü\nabcʼdefghijklmnoprstuvwyz ñ ü\nBrezhoneg: ch, cʼh, ñ, ù, ü."),
      Preset("language-bulgarian", practiceGroup, "SampleText.Language.Bulgarian", "Bulgarisch", "АБВГДЕЖЗИЙКЛМНОПРСТУФХЦЧШЩЪЬЮЯ\nабвгдежзийклмнопрстуфхцчшщъьюя"),
      Preset("language-catalan", practiceGroup, "SampleText.Language.Catalan", "Katalanisch", "AÀBCÇDEÈÉFGHIÍÏJKLMNOÒÓPQRSTUÚÜVWXYZ\naàbcçdeèéfghiíïjklmnoòópqrstuúüvwxyz\nL·L l·l"),
      Preset("language-cornish", practiceGroup, "SampleText.Language.Cornish", "Kornisch", "ABCDEFGHIJKLMNOPQRSTUVWXYZ\nabcdefghijklmnopqrstuvwxyz\nKernewek: a vynnav vy, dhywgh hwi, splann."),
      Preset("language-croatian", practiceGroup, "SampleText.Language.Croatian", "Kroatisch", "ABCČĆDĐEFGHIJKLMNOPRSŠTUVZŽ\nabcčćdđefghijklmnoprsštuvzž"),
      Preset("language-czech", practiceGroup, "SampleText.Language.Czech", "Tschechisch", "AÁBCČDĎEÉĚFGHIÍJKLMNŇOÓPQRŘSŠTŤUÚŮVWXYÝZŽ\naábcčdďeéěfghiíjklmnňoópqrřsštťuúůvwxyýzž"),
      Preset("language-danish", practiceGroup, "SampleText.Language.Danish", "Dänisch", "ABCDEFGHIJKLMNOPQRSTUVWXYZÆØÅ\nabcdefghijklmnopqrstuvwxyzæøå"),
      Preset("language-dutch", practiceGroup, "SampleText.Language.Dutch", "Niederländisch", "ABCDEFGHIJKLMNOPQRSTUVWXYZ IJ\nabcdefghijklmnopqrstuvwxyz ij\nCafé, één, tweeën, België, Curaçao."),
      Preset("language-english", practiceGroup, "SampleText.Language.English", "Englisch", "ABCDEFGHIJKLMNOPQRSTUVWXYZ\nabcdefghijklmnopqrstuvwxyz\nThe quick brown fox jumps over the lazy dog."),
      Preset("language-estonian", practiceGroup, "SampleText.Language.Estonian", "Estnisch", "ABCDEFGHIJKLMNOPQRSŠZŽTUVWÕÄÖÜXY\nabcdefghijklmnopqrsšzžtuvwõäöüxy"),
      Preset("language-faroese", practiceGroup, "SampleText.Language.Faroese", "Färöisch", "AÁBDÐEFGHIÍJKLMNOÓPRSTUÚVYÝÆØ\naábdðefghiíjklmnoóprstuúvyýæø"),
      Preset("language-finnish", practiceGroup, "SampleText.Language.Finnish", "Finnisch", "ABCDEFGHIJKLMNOPQRSTUVWXYZÅÄÖŠŽ\nabcdefghijklmnopqrstuvwxyzåäöšž"),
      Preset("language-french", practiceGroup, "SampleText.Language.French", "Französisch", "AÀÂÆBCÇDEÉÈÊËFGHIÎÏJKLMNOÔŒPQRSTUÙÛÜVWXYŸZ\naàâæbcçdeéèêëfghiîïjklmnoôœpqrstuùûüvwxyÿz"),
      Preset("language-frisian", practiceGroup, "SampleText.Language.Frisian", "Friesisch", "ABCDEFGHIJKLMNOPQRSTUVWXYZ ÂÊÔÛÚÙÜ\nabcdefghijklmnopqrstuvwxyz âêôûúùü\nFrysk: bêd, hûs, skûtsje, Fryslân."),
      Preset("language-galician", practiceGroup, "SampleText.Language.Galician", "Galicisch", "ABCDEFGHIJKLMNOPQRSTUVWXYZ Ñ\nabcdefghijklmnopqrstuvwxyz ñ\nGalego: acción, corazón, nai, mañá."),
      Preset("language-german", practiceGroup, "SampleText.Language.German", "Deutsch", "ABCDEFGHIJKLMNOPQRSTUVWXYZÄÖÜẞ\nabcdefghijklmnopqrstuvwxyzäöüß\nFranz jagt im komplett verwahrlosten Taxi quer durch Bayern."),
      Preset("language-greek-modern", practiceGroup, "SampleText.Language.GreekModern", "Griechisch (Modern)", "ΑΒΓΔΕΖΗΘΙΚΛΜΝΞΟΠΡΣΤΥΦΧΨΩ\nαβγδεζηθικλμνξοπρστυφχψω\nΆΈΉΊΌΎΏ άέήίόύώ ϊϋΐΰ"),
      Preset("language-hungarian", practiceGroup, "SampleText.Language.Hungarian", "Ungarisch", "AÁBCDEÉFGHIÍJKLMNOÓÖŐPQRSTUÚÜŰVWXYZ\naábcdeéfghiíjklmnoóöőpqrstuúüűvwxyz"),
      Preset("language-icelandic", practiceGroup, "SampleText.Language.Icelandic", "Isländisch", "AÁBDÐEÉFGHIÍJKLMNOÓPRSTUÚVXYÝÞÆÖ\naábdðeéfghiíjklmnoóprstuúvxyýþæö"),
      Preset("language-irish", practiceGroup, "SampleText.Language.Irish", "Irisch", "AÁBCDEÉFGHIÍJKLMNOÓPQRSTUÚVWXYZ\naábcdeéfghiíjklmnoópqrstuúvwxyz\nGaeilge: Áth Cliath, Éire, fáilte."),
      Preset("language-italian", practiceGroup, "SampleText.Language.Italian", "Italienisch", "ABCDEFGHIJKLMNOPQRSTUVWXYZ ÀÈÉÌÍÎÒÓÙÚ\nabcdefghijklmnopqrstuvwxyz àèéìíîòóùú"),
      Preset("language-latvian", practiceGroup, "SampleText.Language.Latvian", "Lettisch", "AĀBCČDEĒFGĢHIĪJKĶLĻMNŅOPRSŠTUŪVZŽ\naābcčdeēfgģhiījkķlļmnņoprsštuūvzž"),
      Preset("language-lithuanian", practiceGroup, "SampleText.Language.Lithuanian", "Litauisch", "AĄBCČDEĘĖFGHIĮYJKLMNOPRSŠTUŲŪVZŽ\naąbcčdeęėfghiįyjklmnoprsštuųūvzž"),
      Preset("language-luxembourgish", practiceGroup, "SampleText.Language.Luxembourgish", "Luxemburgisch", "ABCDEFGHIJKLMNOPQRSTUVWXYZ ÄËÉÏÖÜ\nabcdefghijklmnopqrstuvwxyz äëéïöü\nLëtzebuergesch: Moien, Lëtzebuerg, schéin."),
      Preset("language-macedonian", practiceGroup, "SampleText.Language.Macedonian", "Mazedonisch", "АБВГДЃЕЖЗЅИЈКЛЉМНЊОПРСТЌУФХЦЧЏШ\nабвгдѓежзѕијклљмнњопрстќуфхцчџш"),
      Preset("language-maltese", practiceGroup, "SampleText.Language.Maltese", "Maltesisch", "ABCĊDEFGĠGĦHIĦJKLMNOQRSŻZ\nabcċdefgġgħhiħjklmnoqrsżz"),
      Preset("language-manx", practiceGroup, "SampleText.Language.Manx", "Manx", "ABCDEFGHIJKLMNOPQRSTUVWXYZ Ç\nabcdefghijklmnopqrstuvwxyz ç\nGaelg: Ellan Vannin, moghrey mie, çhengey."),
      Preset("language-montenegrin-latin", practiceGroup, "SampleText.Language.MontenegrinLatin", "Montenegrinisch (Lateinisch)", "ABCČĆDĐEFGHIJKLMNOPRSŚŠTUVZŹŽ\nabcčćdđefghijklmnoprsśštuvzźž"),
      Preset("language-montenegrin-cyrillic", practiceGroup, "SampleText.Language.MontenegrinCyrillic", "Montenegrinisch (Kyrillisch)", "АБВГДЂЕЖЗС́ИЈКЛЉМНЊОПРСТЋУФХЦЧЏШЗ́\nабвгдђежзс́ијклљмнњопрстћуфхцчџшз́"),
      Preset("language-norwegian-bokmal", practiceGroup, "SampleText.Language.NorwegianBokmal", "Norwegisch Bokmål", "ABCDEFGHIJKLMNOPQRSTUVWXYZÆØÅ\nabcdefghijklmnopqrstuvwxyzæøå"),
      Preset("language-norwegian-nynorsk", practiceGroup, "SampleText.Language.NorwegianNynorsk", "Norwegisch Nynorsk", "ABCDEFGHIJKLMNOPQRSTUVWXYZÆØÅ\nabcdefghijklmnopqrstuvwxyzæøå"),
      Preset("language-occitan", practiceGroup, "SampleText.Language.Occitan", "Okzitanisch", "ABCDEFGHIJKLMNOPQRSTUVWXYZ ÀÇÈÉÍÒÓÚÜ\nabcdefghijklmnopqrstuvwxyz àçèéíòóúü\nOccitan: òc, lenga d’òc, Provença."),
      Preset("language-polish", practiceGroup, "SampleText.Language.Polish", "Polnisch", "AĄBCĆDEĘFGHIJKLŁMNŃOÓPRSŚTUWYZŹŻ\naąbcćdeęfghijklłmnńoóprsśtuwyzźż"),
      Preset("language-portuguese", practiceGroup, "SampleText.Language.Portuguese", "Portugiesisch", "AÁÀÂÃBCÇDEÉÊFGHIÍJKLMNOÓÔÕPQRSTUÚÜVWXYZ\naáàâãbcçdeéêfghiíjklmnoóôõpqrstuúüvwxyz"),
      Preset("language-romanian", practiceGroup, "SampleText.Language.Romanian", "Rumänisch", "AĂÂBCDEFGHIÎJKLMNOPQRSȘŞTȚŢUVWXYZ\naăâbcdefghiîjklmnopqrsșştțţuvwxyz"),
      Preset("language-romansh", practiceGroup, "SampleText.Language.Romansh", "Rätoromanisch", "ABCDEFGHIJKLMNOPQRSTUVWXYZ ÀÈÉÌÒÙÜ\nabcdefghijklmnopqrstuvwxyz àèéìòùü\nRumantsch: Svizra, Grischun, rumantsch."),
      Preset("language-romani", practiceGroup, "SampleText.Language.Romani", "Romani (lateinisch)", "ABCČĆDEFGHIJKLMNOPRSŠTUVZŽ\nabcčćdefghijklmnoprsštuvzž\nRomani: čhavo, šukar, žuvli."),
      Preset("language-russian", practiceGroup, "SampleText.Language.Russian", "Russisch", "АБВГДЕЁЖЗИЙКЛМНОПРСТУФХЦЧШЩЪЫЬЭЮЯ\nабвгдеёжзийклмнопрстуфхцчшщъыьэюя"),
      Preset("language-northern-sami", practiceGroup, "SampleText.Language.NorthernSami", "Nordsamisch", "AÁBCČDĐEFGHIJKLMNOPRSŠTŦUVZŽ\naábcčdđefghijklmnoprsštŧuvzž"),
      Preset("language-scottish-gaelic", practiceGroup, "SampleText.Language.ScottishGaelic", "Schottisch-Gälisch", "AÀBCDEÈFGHIÌJKLMNOÒPQRSTUÙVWXYZ\naàbcdeèfghiìjklmnoòpqrstuùvwxyz"),
      Preset("language-serbian-latin", practiceGroup, "SampleText.Language.SerbianLatin", "Serbisch (Lateinisch)", "ABCČĆDĐEFGHIJKLMNOPRSŠTUVZŽ\nabcčćdđefghijklmnoprsštuvzž"),
      Preset("language-serbian-cyrillic", practiceGroup, "SampleText.Language.SerbianCyrillic", "Serbisch (Kyrillisch)", "АБВГДЂЕЖЗИЈКЛЉМНЊОПРСТЋУФХЦЧЏШ\nабвгдђежзијклљмнњопрстћуфхцчџш"),
      Preset("language-slovak", practiceGroup, "SampleText.Language.Slovak", "Slowakisch", "AÁÄBCČDĎEÉFGHIÍJKLMNŇOÓÔPQRŔSŠTŤUÚVWXYÝZŽ\naáäbcčdďeéfghiíjklmnňoóôpqrŕsštťuúvwxyýzž"),
      Preset("language-slovenian", practiceGroup, "SampleText.Language.Slovenian", "Slowenisch", "ABCČDEFGHIJKLMNOPRSŠTUVZŽ\nabcčdefghijklmnoprsštuvzž"),
      Preset("language-sorbian", practiceGroup, "SampleText.Language.Sorbian", "Sorbisch", "AÁBCČĆDŹEĚFGHIÍJKLMNŃOÓPQRŘSŠŚTUVWXYÝZŽ\naábcčćdźeěfghiíjklmnńoópqrřsšśtuvwxyýzž"),
      Preset("language-spanish", practiceGroup, "SampleText.Language.Spanish", "Spanisch", "AÁBCDEÉFGHIÍJKLMNÑOÓPQRSTUÚÜVWXYZ\naábcdeéfghiíjklmnñoópqrstuúüvwxyz ¿¡"),
      Preset("language-swedish", practiceGroup, "SampleText.Language.Swedish", "Schwedisch", "ABCDEFGHIJKLMNOPQRSTUVWXYZÅÄÖ\nabcdefghijklmnopqrstuvwxyzåäö"),
      Preset("language-turkish-language", practiceGroup, "SampleText.Language.Turkish", "Türkisch", "ABCÇDEFGĞHIİJKLMNOÖPRSŞTUÜVYZ\nabcçdefgğhıijklmnoöprsştuüvyz"),
      Preset("language-ukrainian", practiceGroup, "SampleText.Language.Ukrainian", "Ukrainisch", "АБВГҐДЕЄЖЗИІЇЙКЛМНОПРСТУФХЦЧШЩЬЮЯ\nабвгґдеєжзиіїйклмнопрстуфхцчшщьюя"),
      Preset("language-welsh", practiceGroup, "SampleText.Language.Welsh", "Walisisch", "ABCDEFGHILMNOPRSTUWY ÂÊÎÔÛŴŶ\nabcdefghilmnoprstuwy âêîôûŵŷ\nCymraeg: Cymru, ŵ, ŷ, ll, dd."),
      Preset("language-yiddish", practiceGroup, "SampleText.Language.Yiddish", "Jiddisch", "א ב ג ד ה ו ז ח ט י כ ל מ נ ס ע פ צ ק ר ש ת\nך ם ן ף ץ װ ױ ײ ׳ ״"),

      Preset("unicode-basic-latin", unicodeEuropeGroup, "SampleText.Unicode.BasicLatin", "Basic Latin", "! \" # $ % & ' ( ) * + , - . /\n0123456789 : ; < = > ?\nABCDEFGHIJKLMNOPQRSTUVWXYZ [ \\ ] ^ _ `\nabcdefghijklmnopqrstuvwxyz { | } ~"),
      Preset("unicode-latin-1-supplement", unicodeEuropeGroup, "SampleText.Unicode.Latin1Supplement", "Latin-1 Supplement", "¡¢£¤¥¦§¨©ª«¬®¯°±²³´µ¶·¸¹º»¼½¾¿\nÀÁÂÃÄÅÆÇÈÉÊËÌÍÎÏ\nÐÑÒÓÔÕÖ×ØÙÚÛÜÝÞß\nàáâãäåæçèéêëìíîïðñòóôõö÷øùúûüýþÿ"),
      Preset("unicode-latin-extended-a", unicodeEuropeGroup, "SampleText.Unicode.LatinExtendedA", "Latin Extended-A", "ĀāĂăĄąĆćĈĉĊċČčĎďĐđ\nĒēĔĕĖėĘęĚěĜĝĞğĠġĢģ\nĤĥĦħĨĩĪīĬĭĮįİıĲĳĴĵĶķ\nĹĺĻļĽľĿŀŁłŃńŅņŇňŉŊŋ\nŌōŎŏŐőŒœŔŕŖŗŘřŚśŜŝŞşŠš\nŢţŤťŦŧŨũŪūŬŭŮůŰűŲųŴŵŶŷŸŹźŻżŽžſ"),
      Preset("unicode-latin-extended-b", unicodeEuropeGroup, "SampleText.Unicode.LatinExtendedB", "Latin Extended-B", "ƀƁƂƃƄƅƆƇƈƉƊƋƌƍƎƏƐƑƒƓƔƕƖƗƘƙƚƛƜƝƞƟ\nƠơƢƣƤƥƦƧƨƩƪƫƬƭƮƯưƱƲƳƴƵƶƷƸƹƺƻƼƽƾƿ\nǄǅǆǇǈǉǊǋǌǍǎǏǐǑǒǓǔǕǖǗǘǙǚǛǜǞǟǠǡǢǣǤǥǦǧǨǩǪǫǬǭ"),
      Preset("unicode-latin-extended-c", unicodeEuropeGroup, "SampleText.Unicode.LatinExtendedC", "Latin Extended-C", "ⱠⱡⱢⱣⱤⱥⱦⱧⱨⱩⱪⱫⱬⱭⱮⱯ\nⱰⱱⱲⱳⱴⱵⱶⱷⱸⱹⱺⱻⱼⱽⱾⱿ"),
      Preset("unicode-latin-extended-d", unicodeEuropeGroup, "SampleText.Unicode.LatinExtendedD", "Latin Extended-D", "꜠꜡ꜢꜣꜤꜥꜦꜧꜨꜩꜪꜫꜬꜭꜮꜯ\nꜲꜳꜴꜵꜶꜷꜸꜹꜺꜻꜼꜽꜾꜿꝀꝁ\nꝂꝃꝄꝅꝆꝇꝈꝉꝊꝋꝌꝍꝎꝏꝐꝑꝒꝓꝔꝕꝖꝗꝘꝙꝚꝛꝜꝝꝞꝟ"),
      Preset("unicode-latin-extended-e", unicodeEuropeGroup, "SampleText.Unicode.LatinExtendedE", "Latin Extended-E", "ꬰꬱꬲꬳꬴꬵꬶꬷꬸꬹꬺꬻꬼꬽꬾꬿ\nꭀꭁꭂꭃꭄꭅꭆꭇꭈꭉꭊꭋꭌꭍꭎꭏ"),
      Preset("unicode-latin-extended-f", unicodeEuropeGroup, "SampleText.Unicode.LatinExtendedF", "Latin Extended-F", "𐞀𐞁𐞂𐞃𐞄𐞅𐞇𐞈𐞉𐞊𐞋𐞌𐞍𐞎𐞏\n𐞐𐞑𐞒𐞓𐞔𐞕𐞖𐞗𐞘𐞙𐞚𐞛𐞜𐞝𐞞𐞟"),
      Preset("unicode-latin-extended-g", unicodeEuropeGroup, "SampleText.Unicode.LatinExtendedG", "Latin Extended-G", ""),
      Preset("unicode-latin-extended-additional", unicodeEuropeGroup, "SampleText.Unicode.LatinExtendedAdditional", "Latin Extended Additional", "ḀḁḂḃḄḅḆḇḈḉḊḋḌḍḎḏ\nḐḑḒḓḔḕḖḗḘḙḚḛḜḝḞḟ\nḠḡḢḣḤḥḦḧḨḩḪḫḬḭḮḯ\nẀẁẂẃẄẅẞẟẠạẢảẤấẦầẨẩẪẫẬậ"),
      Preset("unicode-greek-coptic", unicodeEuropeGroup, "SampleText.Unicode.GreekCoptic", "Greek and Coptic", "ͰͱͲͳͶͷͺͻͼͽ;΄΅ΆΈΉΊΌΎΏ\nΑΒΓΔΕΖΗΘΙΚΛΜΝΞΟΠΡΣΤΥΦΧΨΩ\nαβγδεζηθικλμνξοπρστυφχψωϏϐϑϒϓϔϕϖϗϘϙϚϛ"),
      Preset("unicode-greek-extended", unicodeEuropeGroup, "SampleText.Unicode.GreekExtended", "Greek Extended", "ἀἁἂἃἄἅἆἇ ἐἑἒἓἔἕ ἠἡἢἣἤἥἦἧ\nἰἱἲἳἴἵἶἷ ὀὁὂὃὄὅ ὐὑὒὓὔὕὖὗ\nὠὡὢὣὤὥὦὧ ὰάὲέὴήὶίὸόὺύὼώ"),
      Preset("unicode-cyrillic", unicodeEuropeGroup, "SampleText.Unicode.Cyrillic", "Cyrillic", "АБВГДЕЁЖЗИЙКЛМНОПРСТУФХЦЧШЩЪЫЬЭЮЯ\nабвгдеёжзийклмнопрстуфхцчшщъыьэюя\nЀЁЂЃЄЅІЇЈЉЊЋЌЍЎЏ ѐёђѓєѕіїјљњћќѝўџ"),
      Preset("unicode-cyrillic-supplement", unicodeEuropeGroup, "SampleText.Unicode.CyrillicSupplement", "Cyrillic Supplement", "ԀԁԂԃԄԅԆԇԈԉԊԋԌԍԎԏ\nԐԑԒԓԔԕԖԗԘԙԚԛԜԝԞԟ"),
      Preset("unicode-cyrillic-extended-a", unicodeEuropeGroup, "SampleText.Unicode.CyrillicExtendedA", "Cyrillic Extended-A", "ꙀꙁꙂꙃꙄꙅꙆꙇꙈꙉꙊꙋꙌꙍꙎꙏ\nꙐꙑꙒꙓꙔꙕꙖꙗꙘꙙꙚꙛꙜꙝꙞꙟ"),
      Preset("unicode-cyrillic-extended-b", unicodeEuropeGroup, "SampleText.Unicode.CyrillicExtendedB", "Cyrillic Extended-B", "ꙠꙡꙢꙣꙤꙥꙦꙧꙨꙩꙪꙫꙬꙭꙮ꙯\nꚀꚁꚂꚃꚄꚅꚆꚇꚈꚉꚊꚋꚌꚍꚎꚏ"),
      Preset("unicode-cyrillic-extended-c", unicodeEuropeGroup, "SampleText.Unicode.CyrillicExtendedC", "Cyrillic Extended-C", "ᲀᲁᲂᲃᲄᲅᲆᲇᲈ"),
      Preset("unicode-cyrillic-extended-d", unicodeEuropeGroup, "SampleText.Unicode.CyrillicExtendedD", "Cyrillic Extended-D", ""),
      Preset("unicode-armenian", unicodeEuropeGroup, "SampleText.Unicode.Armenian", "Armenian", "ԱԲԳԴԵԶԷԸԹԺԻԼԽԾԿՀՁՂՃՄՅՆՇՈՉՊՋՌՍՎՏՐՑՒՓՔՕՖ\nաբգդեզէըթժիլխծկհձղճմյնշոչպջռսվտրցւփքօֆ"),
      Preset("unicode-georgian", unicodeEuropeGroup, "SampleText.Unicode.Georgian", "Georgian", "ႠႡႢႣႤႥႦႧႨႩႪႫႬႭႮႯႰႱႲႳႴႵႶႷႸႹႺႻႼႽႾႿ\nაბგდევზთიკლმნოპჟრსტუფქღყშჩცძწჭხჯჰ"),
      Preset("unicode-georgian-extended", unicodeEuropeGroup, "SampleText.Unicode.GeorgianExtended", "Georgian Extended", "ᲐᲑᲒᲓᲔᲕᲖᲗᲘᲙᲚᲛᲜᲝᲞᲟᲠᲡᲢᲣᲤᲥᲦᲧᲨᲩᲪᲫᲬᲭᲮᲯᲰ"),
      Preset("unicode-hebrew", unicodeEuropeGroup, "SampleText.Unicode.Hebrew", "Hebrew", "אבגדהוזחטיכלמנסעפצקרשת\nךםןףץ װױײ ׳״ ְֱֲֳִֵֶַָֹֻּ"),
      Preset("unicode-ogham", unicodeEuropeGroup, "SampleText.Unicode.Ogham", "Ogham", ""),
      Preset("unicode-runic", unicodeEuropeGroup, "SampleText.Unicode.Runic", "Runic", ""),
      Preset("unicode-glagolitic", unicodeEuropeGroup, "SampleText.Unicode.Glagolitic", "Glagolitic", ""),

      Preset("unicode-ipa-extensions", unicodeSpecialGroup, "SampleText.Unicode.IpaExtensions", "IPA Extensions", "ɐɑɒɓɔɕɖɗɘəɚɛɜɝɞɟɠ\nɡɢɣɤɥɦɧɨɩɪɫɬɭɮɯɰ\nɱɲɳɴɵɶɸɹɺɻɼɽɾɿʀʁʂʃʄ"),
      Preset("unicode-phonetic-extensions", unicodeSpecialGroup, "SampleText.Unicode.PhoneticExtensions", "Phonetic Extensions", "ᴀᴁᴂᴃᴄᴅᴆᴇᴈᴉᴊᴋᴌᴍᴎᴏ\nᴐᴑᴒᴓᴔᴕᴖᴗᴘᴙᴚᴛᴜᴝᴞᴟᴠ"),
      Preset("unicode-phonetic-extensions-supplement", unicodeSpecialGroup, "SampleText.Unicode.PhoneticExtensionsSupplement", "Phonetic Extensions Supplement", "ᶀᶁᶂᶃᶄᶅᶆᶇᶈᶉᶊᶋᶌᶍᶎᶏ\nᶐᶑᶒᶓᶔᶕᶖᶗᶘᶙᶚᶛᶜᶝᶞᶟ"),
      Preset("unicode-spacing-modifier-letters", unicodeSpecialGroup, "SampleText.Unicode.SpacingModifierLetters", "Spacing Modifier Letters", "ʰʱʲʳʴʵʶʷʸʻʼʽʾʿˀ\nˁ˂˃˄˅ˆˇˈˉˊˋˌˍˎˏ\nːˑ˒˓˔˕˖˗˘˙˚˛˜˝˞˟"),
      Preset("unicode-modifier-tone-letters", unicodeSpecialGroup, "SampleText.Unicode.ModifierToneLetters", "Modifier Tone Letters", "꜀꜁꜂꜃꜄꜅꜆꜇꜈꜉꜊꜋꜌꜍꜎꜏\n꜐꜑꜒꜓꜔꜕꜖ꜗꜘꜙꜚꜛꜜꜝꜞꜟ"),
      Preset("unicode-combining-diacritical-marks", unicodeSpecialGroup, "SampleText.Unicode.CombiningDiacriticalMarks", "Combining Diacritical Marks", "À Á Â Ã Ā Ă Ȧ Ä Ả Å A̋ Ǎ A̍ A̎ Ȁ\nà á â ã ā ă ȧ ä ả å a̋ ǎ a̍ a̎ ȁ"),
      Preset("unicode-combining-diacritical-marks-extended", unicodeSpecialGroup, "SampleText.Unicode.CombiningDiacriticalMarksExtended", "Combining Diacritical Marks Extended", "A᪰ A᪱ A᪲ A᪳ A᪴ A᪵ A᪶ A᪷ A᪸ A᪹ A᪺ A᪻ A᪼ A᪽ A᪾ Aᪿ"),
      Preset("unicode-combining-diacritical-marks-supplement", unicodeSpecialGroup, "SampleText.Unicode.CombiningDiacriticalMarksSupplement", "Combining Diacritical Marks Supplement", "A᷀ A᷁ A᷂ A᷃ A᷄ A᷅ A᷆ A᷇ A᷈ A᷉ A᷊ A᷋ A᷌ A᷍ A᷎ A᷏"),
      Preset("unicode-combining-diacritical-marks-symbols", unicodeSpecialGroup, "SampleText.Unicode.CombiningDiacriticalMarksForSymbols", "Combining Diacritical Marks for Symbols", "↔⃐ ↔⃑ ↔⃒ ↔⃓ ↔⃔ ↔⃕ ↔⃖ ↔⃗ ↔⃘ ↔⃙ ↔⃚ ↔⃛ ↔⃜ ↔⃝ ↔⃞ ↔⃟"),
      Preset("unicode-combining-half-marks", unicodeSpecialGroup, "SampleText.Unicode.CombiningHalfMarks", "Combining Half Marks", "A︠ A︡ A︢ A︣ A︤ A︥ A︦ A︧ A︨ A︩ A︪ A︫ A︬ A︭ A︮ A︯"),

      Preset("unicode-general-punctuation", unicodeTechnicalGroup, "SampleText.Unicode.GeneralPunctuation", "General Punctuation", "‐‑‒–—―‖‗‘’‚‛“”„‟†‡•‣․‥…‰‱′″‴‵‶‷‹›‼‽‾⁄⁅⁆⁇⁈⁉"),
      Preset("unicode-superscripts-subscripts", unicodeTechnicalGroup, "SampleText.Unicode.SuperscriptsSubscripts", "Superscripts and Subscripts", "⁰¹²³⁴⁵⁶⁷⁸⁹ ⁺⁻⁼⁽⁾ ⁿ ⁱ\n₀₁₂₃₄₅₆₇₈₉ ₊₋₌₍₎ ₐₑₕᵢⱼₖₗₘₙₒₚᵣₛₜᵤᵥₓ"),
      Preset("unicode-currency-symbols", unicodeTechnicalGroup, "SampleText.Unicode.CurrencySymbols", "Currency Symbols", "₠₡₢₣₤₥₦₧₨₩₪₫€₭₮₯\n₰₱₲₳₴₵₶₷₸₹₺₻₼₽₾₿"),
      Preset("unicode-letterlike-symbols", unicodeTechnicalGroup, "SampleText.Unicode.LetterlikeSymbols", "Letterlike Symbols", "℀℁℃℄℅℆ℇ℈℉ℊℋℌℍℎℏℐ\nℑℒℓ℔ℕ№℗℘ℙℚℛℜℝ℞℟℠\n℡™℣ℤ℥Ω℧ℨ℩KÅℬℭ℮ℯℰ"),
      Preset("unicode-number-forms", unicodeTechnicalGroup, "SampleText.Unicode.NumberForms", "Number Forms", "⅐⅑⅒⅓⅔⅕⅖⅗⅘⅙⅚⅛⅜⅝⅞\nⅠⅡⅢⅣⅤⅥⅦⅧⅨⅩⅪⅫⅬⅭⅮⅯ\nⅰⅱⅲⅳⅴⅵⅶⅷⅸⅹⅺⅻⅼⅽⅾⅿ"),
      Preset("unicode-arrows", unicodeTechnicalGroup, "SampleText.Unicode.Arrows", "Arrows", "←↑→↓↔↕↖↗↘↙↚↛↜↝↞↟\n↠↡↢↣↤↥↦↧↨↩↪↫↬↭↮↯\n↰↱↲↳↴↵↶↷↸↹↺↻↼↽↾↿"),
      Preset("unicode-supplemental-arrows-a", unicodeTechnicalGroup, "SampleText.Unicode.SupplementalArrowsA", "Supplemental Arrows-A", "⟰⟱⟲⟳⟴⟵⟶⟷⟸⟹⟺⟻⟼⟽⟾⟿"),
      Preset("unicode-supplemental-arrows-b", unicodeTechnicalGroup, "SampleText.Unicode.SupplementalArrowsB", "Supplemental Arrows-B", "⤀⤁⤂⤃⤄⤅⤆⤇⤈⤉⤊⤋⤌⤍⤎⤏\n⤐⤑⤒⤓⤔⤕⤖⤗⤘⤙⤚⤛⤜⤝⤞⤟"),
      Preset("unicode-supplemental-arrows-c", unicodeTechnicalGroup, "SampleText.Unicode.SupplementalArrowsC", "Supplemental Arrows-C", "🠀🠁🠂🠃🠄🠅🠆🠇🠈🠉🠊🠋🠐🠑🠒🠓\n🠔🠕🠖🠗🠘🠙🠚🠛🠜🠝🠞🠟🠠🠡🠢🠣"),
      Preset("unicode-mathematical-operators", unicodeTechnicalGroup, "SampleText.Unicode.MathematicalOperators", "Mathematical Operators", "∀∁∂∃∄∅∆∇∈∉∊∋∌∍∎∏\n∐∑−∓∔∕∖∗∘∙√∛∜∝∞∟∠\n∡∢∣∤∥∦∧∨∩∪∫∬∭∮∯∰"),
      Preset("unicode-supplemental-math-operators", unicodeTechnicalGroup, "SampleText.Unicode.SupplementalMathOperators", "Supplemental Mathematical Operators", "⨀⨁⨂⨃⨄⨅⨆⨇⨈⨉⨊⨋⨌⨍⨎⨏\n⨐⨑⨒⨓⨔⨕⨖⨗⨘⨙⨚⨛⨜⨝⨞⨟"),
      Preset("unicode-misc-math-symbols-a", unicodeTechnicalGroup, "SampleText.Unicode.MiscMathSymbolsA", "Miscellaneous Mathematical Symbols-A", "⟀⟁⟂⟃⟄⟅⟆⟇⟈⟉⟊⟋⟌⟍⟎⟏\n⟐⟑⟒⟓⟔⟕⟖⟗⟘⟙⟚⟛⟜⟝⟞⟟"),
      Preset("unicode-misc-math-symbols-b", unicodeTechnicalGroup, "SampleText.Unicode.MiscMathSymbolsB", "Miscellaneous Mathematical Symbols-B", "⦀⦁⦂⦃⦄⦅⦆⦇⦈⦉⦊⦋⦌⦍⦎⦏\n⦐⦑⦒⦓⦔⦕⦖⦗⦘⦙⦚⦛⦜⦝⦞⦟"),
      Preset("unicode-mathematical-alphanumeric-symbols", unicodeTechnicalGroup, "SampleText.Unicode.MathematicalAlphanumericSymbols", "Mathematical Alphanumeric Symbols", "𝐀𝐁𝐂𝐃𝐄𝐅𝐆𝐇𝐈𝐉 𝐚𝐛𝐜𝐝𝐞𝐟𝐠𝐡𝐢𝐣\n𝑨𝑩𝑪𝑫𝑬𝑭𝑮𝑯𝑰𝑱 𝒂𝒃𝒄𝒅𝒆𝒇𝒈𝒉𝒊𝒋\n𝔄𝔅\uD835\uDD06𝔇𝔈𝔉𝔊\uD835\uDD0B\uD835\uDD0C𝔍 𝕒𝕓𝕔𝕕𝕖𝕗𝕘𝕙𝕚𝕛"),
      Preset("unicode-misc-technical", unicodeTechnicalGroup, "SampleText.Unicode.MiscTechnical", "Miscellaneous Technical", "⌂⌃⌄⌅⌆⌇⌈⌉⌊⌋⌌⌍⌎⌏⌐⌑\n⌒⌓⌔⌕⌖⌗⌘⌙⌚⌛⌜⌝⌞⌟⌠⌡\n⌢⌣⌤⌥⌦⌧⌨〈〉⌫⌬⌭⌮⌯⌰⌱"),
      Preset("unicode-control-pictures", unicodeTechnicalGroup, "SampleText.Unicode.ControlPictures", "Control Pictures", "␀␁␂␃␄␅␆␇␈␉␊␋␌␍␎␏\n␐␑␒␓␔␕␖␗␘␙␚␛␜␝␞␟␠␡"),
      Preset("unicode-enclosed-alphanumerics", unicodeTechnicalGroup, "SampleText.Unicode.EnclosedAlphanumerics", "Enclosed Alphanumerics", "①②③④⑤⑥⑦⑧⑨⑩⑪⑫⑬⑭⑮⑯⑰⑱⑲⑳\nⒶⒷⒸⒹⒺⒻⒼⒽⒾⒿⓀⓁⓂⓃⓄⓅ\nⓐⓑⓒⓓⓔⓕⓖⓗⓘⓙⓚⓛⓜⓝⓞⓟ"),
      Preset("unicode-box-drawing", unicodeTechnicalGroup, "SampleText.Unicode.BoxDrawing", "Box Drawing", "─━│┃┄┅┆┇┈┉┊┋┌┍┎┏\n┐┑┒┓└┕┖┗┘┙┚┛├┝┞┟\n┠┡┢┣┤┥┦┧┨┩┪┫┬┭┮┯"),
      Preset("unicode-block-elements", unicodeTechnicalGroup, "SampleText.Unicode.BlockElements", "Block Elements", "▀▁▂▃▄▅▆▇█▉▊▋▌▍▎▏\n▐░▒▓▔▕▖▗▘▙▚▛▜▝▞▟"),
      Preset("unicode-geometric-shapes", unicodeTechnicalGroup, "SampleText.Unicode.GeometricShapes", "Geometric Shapes", "■□▢▣▤▥▦▧▨▩▪▫▬▭▮▯\n▰▱▲△▴▵▶▷▸▹►▻▼▽▾▿\n◀◁◂◃◄◅◆◇◈◉◊○◌◍◎●"),
      Preset("unicode-misc-symbols", unicodeTechnicalGroup, "SampleText.Unicode.MiscSymbols", "Miscellaneous Symbols", "☀☁☂☃☄★☆☇☈☉☊☋☌☍☎☏\n☐☑☒☓☔☕☖☗☘☙☚☛☜☝☞☟\n☠☡☢☣☤☥☦☧☨☩☪☫☬☭☮☯"),
      Preset("unicode-dingbats", unicodeTechnicalGroup, "SampleText.Unicode.Dingbats", "Dingbats", "✁✂✃✄✅✆✇✈✉✊✋✌✍✎✏\n✐✑✒✓✔✕✖✗✘✙✚✛✜✝✞✟\n✠✡✢✣✤✥✦✧✨✩✪✫✬✭✮✯"),
      Preset("unicode-misc-symbols-arrows", unicodeTechnicalGroup, "SampleText.Unicode.MiscSymbolsArrows", "Miscellaneous Symbols and Arrows", "⬀⬁⬂⬃⬄⬅⬆⬇⬈⬉⬊⬋⬌⬍⬎⬏\n⭐⭑⭒⭓⭔⭕⭖⭗⭘⭙⭚⭛⭜⭝⭞⭟"),

      Preset("japanese-hiragana", unicodeAsianGroup, "SampleText.JapaneseHiragana", "Japanisch: Hiragana", "あいうえお かきくけこ さしすせそ たちつてと\nなにぬねの はひふへほ まみむめも やゆよ らりるれろ わをん"),
      Preset("japanese-katakana", unicodeAsianGroup, "SampleText.JapaneseKatakana", "Japanisch: Katakana", "アイウエオ カキクケコ サシスセソ タチツテト\nナニヌネノ ハヒフヘホ マミムメモ ヤユヨ ラリルレロ ワヲン"),
      Preset("cjk-common", unicodeAsianGroup, "SampleText.CjkCommon", "CJK-Ideogramme", "日本語 中国語 漢字 仮名 文字 書体 活版 印刷\n東京 北京 上海 台北 香港")
    };
  }
}
