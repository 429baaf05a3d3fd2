using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;

namespace FontWerk.Models;
