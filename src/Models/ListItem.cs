/*
 * Holds three display lines and a distance string, with no logic of its own.
 */
namespace Lantavik.Models
{
    public class ListItem
    {
        public string LineOne { get; set; }
        public string LineTwo { get; set; }
        public string LineThree { get; set; }
        public string Distance { get; set; }
    }
}
