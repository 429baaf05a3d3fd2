/*
 * Offers the same two outputs as the project sheet service, for specimen sheet snapshots.
 */
using FontWerk.Models;

namespace FontWerk.Services
{
    public interface ISpecimenSheetOutputService
    {
        bool Print(SpecimenSheetSnapshot snapshot);

        void ExportPdf(
            SpecimenSheetSnapshot snapshot,
            string filePath);
    }
}
