/*
 * Declares a view model based on NotifyEntity with no members of its own.
 */
using System.Windows;
using BrilaRa.Api;
using BrilaRa.Data;

namespace BrilaRa.ViewModels
{
    public class MainViewModel : NotifyEntity
    {
        public MainViewModel()
        {
            
        }
    }
}
