/*
 * Prints a project sheet snapshot or writes it to a PDF path.
 */
using FontWerk.Models;

namespace FontWerk.Services;

public interface IProjectSheetOutputService
{
    bool Print(ProjectSheetSnapshot snapshot);

    void ExportPdf(ProjectSheetSnapshot snapshot, string filePath);
}
