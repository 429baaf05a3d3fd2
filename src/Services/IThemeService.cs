/*
 * Applies a chosen AppTheme; the call returns nothing.
 */
using FontWerk.Models;

namespace FontWerk.Services;

public interface IThemeService
{
    void ApplyTheme(AppTheme theme);
}
