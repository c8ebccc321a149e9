/*
 * Reads a rebar-zone JSON file into a RebarZonesDocument.
 */
using Newtonsoft.Json;
using SmartRebar.Models;
using System.IO;

namespace SmartRebar.Services
{
    public static class JsonLoader
    {
        public static RebarZonesDocument LoadFromFile(string path)
        {
            // Both a null or whitespace path and a missing file throw FileNotFoundException.
            if (string.IsNullOrWhiteSpace(path))
                throw new FileNotFoundException("Не указан путь к JSON.");

            if (!File.Exists(path))
                throw new FileNotFoundException("JSON файл не найден: " + path);

            string json = File.ReadAllText(path);
            RebarZonesDocument doc = JsonConvert.DeserializeObject<RebarZonesDocument>(json);

            // JSON text of "null" deserializes to null, and that case ends up here.
            if (doc == null)
                throw new InvalidDataException("Не удалось десериализовать JSON в RebarZonesDocument.");

            return doc;
        }
    }
}
