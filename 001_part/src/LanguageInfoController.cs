/*
 * Keeps a two-language choice between sessions and fills the info screen in that language. Start
 * either creates the choice file from the dropdown's current value or reads the stored index back
 * into the dropdown, then calls ChoseLangvich. The text methods put one string of each pair into
 * the three labels and the InfoDate label, and they show either Telegram or Linkedin. The file
 * holds a one-element int array written with BinaryFormatter and parsed back byte by byte in
 * ReadIntArray.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

public class LanguageInfoController : MonoBehaviour
{
    /// <summary>
    /// Its value picks the language. The text methods act only on 0 and 1, and any other value
    /// leaves labels and objects unchanged.
    /// </summary>
    public Dropdown Langvich;
    int lakal;

    public TextMeshProUGUI text1, text2, text3;

    /// <summary>
    /// InfoDate must carry a TextMeshProUGUI component, because the text methods fetch it with
    /// GetComponent and set its text directly.
    /// </summary>
    public GameObject InfoDate, Telegram, Linkedin;

    void Start()
    {
        // On the first run the dropdown's selection at Start time becomes the stored choice, and
        // the file is created.
        if (!File.Exists(Application.persistentDataPath + AppText.LabelStrings.jg()))
        {
            int[] score = new int[1];
            score[0] = Langvich.value;



            BinaryFormatter value_bf = new BinaryFormatter();
            FileStream value_file = new FileStream(Application.persistentDataPath + AppText.LabelStrings.jg(), FileMode.Create);

            value_bf.Serialize(value_file, score);
            value_file.Close();
        }
        else
        {
            int[] amount_coins = new int[1];

            // On later runs FileMode.Open throws if the file has gone. A stored empty array makes
            // the [0] read below throw IndexOutOfRangeException.
            FileStream file2 = new FileStream(Application.persistentDataPath + AppText.LabelStrings.jg(), FileMode.Open);

            amount_coins = ReadIntArray(file2);
            file2.Close();

            lakal = amount_coins[0];

            if (Langvich != null)
            {
                // Setting the dropdown here lets ChoseLangvich, which reads Langvich.value, show
                // the saved language.
                Langvich.value = amount_coins[0];
            }


        }


        ChoseLangvich();

    }



    /// <summary>
    /// Overwrites the stored choice with the current dropdown value. FileMode.Open needs the file
    /// to exist, and Start creates it on the first run, so Start must have run first.
    /// </summary>
    public void RecordLangVal()
    {
        int[] score = new int[1];
        score[0] = Langvich.value;



        BinaryFormatter bf = new BinaryFormatter();
        FileStream file = new FileStream(Application.persistentDataPath + AppText.LabelStrings.jg(), FileMode.Open);

        bf.Serialize(file, score);
        file.Close();
    }



    /// <summary>
    /// Builds four two-entry string lists, one per target, with the index-0 string first. Each
    /// second name points at the same list, not a copy. With value 1, text1 gets the second string
    /// of the first list, and Linkedin shows while Telegram hides.
    /// </summary>
    public void ChoseLangvich()
    {
        List<string> Dbname = new List<string>();
        Dbname.Add(AppText.LabelStrings.cqw());
        Dbname.Add(AppText.LabelStrings.cqx());
        List<string> Printer = Dbname;

        List<string> DbNote = new List<string>();
        DbNote.Add(AppText.LabelStrings.cqy());
        DbNote.Add(AppText.LabelStrings.cqz());

        List<string> Dblevel = DbNote;
        List<string> PrinterNote = new List<string>();
        PrinterNote.Add(AppText.LabelStrings.cra());
        PrinterNote.Add(AppText.LabelStrings.crb());

        List<string> DbWork = PrinterNote;

        List<string> Po = new List<string>();
        Po.Add(AppText.LabelStrings.crc());
        Po.Add(AppText.LabelStrings.crd());

        List<string> Podizayner = Po;
        if (Langvich.value == 0)
        {
            text1.text = Printer[0];
            text2.text = Dblevel[0];
            text3.text = DbWork[0];

            InfoDate.GetComponent<TextMeshProUGUI>().text = Podizayner[0];


            Telegram.SetActive(true);
            Linkedin.SetActive(false);


        }
        if (Langvich.value == 1)
        {
            text1.text = Printer[1];
            text2.text = Dblevel[1];
            text3.text = DbWork[1];

            InfoDate.GetComponent<TextMeshProUGUI>().text = Podizayner[1];


            Telegram.SetActive(false);
            Linkedin.SetActive(true);
        }

    }

    /// <summary>
    /// Same branching as ChoseLangvich over another eight strings. Whichever text method runs last
    /// decides what the labels show.
    /// </summary>
    public void ApplyFallbackInfoTexts()
    {
        List<string> Dbname = new List<string>();
        Dbname.Add(AppText.LabelStrings.cre());
        Dbname.Add(AppText.LabelStrings.crf());
        List<string> Printer = Dbname;

        List<string> DbNote = new List<string>();
        DbNote.Add(AppText.LabelStrings.crg());
        DbNote.Add(AppText.LabelStrings.crh());

        List<string> Dblevel = DbNote;

        List<string> PrinterNote = new List<string>();
        PrinterNote.Add(AppText.LabelStrings.cri());
        PrinterNote.Add(AppText.LabelStrings.crj());

        List<string> DbWork = PrinterNote;

        List<string> Po = new List<string>();
        Po.Add(AppText.LabelStrings.crk());
        Po.Add(AppText.LabelStrings.crl());

        List<string> Podizayner = Po;
        if (Langvich.value == 0)
        {
            text1.text = Printer[0];
            text2.text = Dblevel[0];
            text3.text = DbWork[0];

            InfoDate.GetComponent<TextMeshProUGUI>().text = Podizayner[0];


            Telegram.SetActive(true);
            Linkedin.SetActive(false);




        }
        if (Langvich.value == 1)
        {
            text1.text = Printer[1];
            text2.text = Dblevel[1];
            text3.text = DbWork[1];

            InfoDate.GetComponent<TextMeshProUGUI>().text = Podizayner[1];


            Telegram.SetActive(false);
            Linkedin.SetActive(true);
        }

    }
    public void ApplyInfoTexts()
    {
        List<string> Dbname = new List<string>();
        Dbname.Add(AppText.LabelStrings.cqo());
        Dbname.Add(AppText.LabelStrings.cqp());
        List<string> Printer = Dbname;

        List<string> DbNote = new List<string>();
        DbNote.Add(AppText.LabelStrings.cqq());
        DbNote.Add(AppText.LabelStrings.cqr());

        List<string> Dblevel = DbNote;

        List<string> PrinterNote = new List<string>();
        PrinterNote.Add(AppText.LabelStrings.cqs());
        PrinterNote.Add(AppText.LabelStrings.cqt());

        List<string> DbWork = PrinterNote;

        List<string> Po = new List<string>();
        Po.Add(AppText.LabelStrings.cqu());
        Po.Add(AppText.LabelStrings.cqv());

        List<string> Podizayner = Po;
        if (Langvich.value == 0)
        {
            text1.text = Printer[0];
            text2.text = Dblevel[0];
            text3.text = DbWork[0];

            InfoDate.GetComponent<TextMeshProUGUI>().text = Podizayner[0];


            Telegram.SetActive(true);
            Linkedin.SetActive(false);


        }
        if (Langvich.value == 1)
        {
            text1.text = Printer[1];
            text2.text = Dblevel[1];
            text3.text = DbWork[1];

            InfoDate.GetComponent<TextMeshProUGUI>().text = Podizayner[1];


            Telegram.SetActive(false);
            Linkedin.SetActive(true);
        }

    }
    /// <summary>
    /// Stores the dropdown value at the crm() path. FileMode.Open throws when that file does not
    /// exist, and nothing in this class creates it.
    /// </summary>
    public void SaveLanguageChoiceToFile()
    {
        int[] score = new int[1];
        score[0] = Langvich.value;



        BinaryFormatter languj_bf = new BinaryFormatter();
        FileStream languj_file = new FileStream(Application.persistentDataPath + AppText.LabelStrings.crm(), FileMode.Open);

        languj_bf.Serialize(languj_file, score);
        languj_file.Close();
    }

    /// <summary>
    /// Reads back the one-int-array files that BinaryFormatter writes by checking fixed bytes: a 0
    /// byte, 16 skipped bytes, a 15 byte, a skipped int, the count, an 8 byte, then count int32
    /// values.
    /// </summary>
    private static int[] ReadIntArray(Stream stream)
    {
        var reader = new BinaryReader(stream);
        // A wrong marker byte raises SerializationException. A file that ends early makes
        // BinaryReader throw EndOfStreamException.
        if (reader.ReadByte() != 0)
            throw new SerializationException();
        reader.ReadBytes(16);
        if (reader.ReadByte() != 15)
            throw new SerializationException();
        reader.ReadInt32();
        int length = reader.ReadInt32();
        // Each value needs 4 bytes, so the count may not exceed a quarter of the file length: a
        // 40-byte file allows at most 10. Any trailing bytes stay unread.
        if (reader.ReadByte() != 8 || length < 0 || length > stream.Length / 4)
            throw new SerializationException();
        var values = new int[length];
        for (int i = 0; i < length; i++)
            values[i] = reader.ReadInt32();
        return values;
    }
}
