/*
 * A contract with one method that takes a message string to show.
 */
using dratania.Models;


namespace dratania.ViewModels
{
    public  interface IGlobalMessage
    {
        void ShowMessage(string content);
    }
}
