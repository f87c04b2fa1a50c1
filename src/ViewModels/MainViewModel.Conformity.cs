using Aquarel_plus.Documents;
using MigraDocCore.DocumentObjectModel;
using MigraDocCore.Rendering;
using System;
using System.IO;
using System.Linq;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Input;

namespace Aquarel_plus.ViewModels
{
    /// <summary>
    /// The conformity report: its settings, its standard and its PDF.
    /// </summary>
    public partial class MainViewModel : ViewModelBase
    {
        #region Conformité

        /// <summary>
        /// SelectedPages is read by position in ExportConformPdf, so it needs at least one entry
        /// for each of the five report pages, in the same order as the builders there.
        /// </summary>
        public ParamConformDoc ParamConform { get; set; }
        public DateTime StartDateConform { get; set; }
        public DateTime EndDateConform { get; set; }
        public String CommentConform { get; set; }

        public String PdfExtension { get; } = ".pdf";
        public String PdfFilter { get; } = "Fichiers PDF (*.pdf)|*.pdf|Tous les fichiers(*.*)|*";
        public String StandardFilter { get; } = "Standards (*.json)|*.json|Tous les fichiers(*.*)|*";

        public ICommand ClickLoadStandard
        {
            get
            {
                if (_loadStandard == null)
                    _loadStandard = new RelayCommand(
                        param => { LoadFileDialog(param, ".json", StandardFilter, LoadStandard); },
                        param => true
                    );
                return _loadStandard;
            }
        }

        public ICommand ClickExportConform
        {
            get
            {
                if (_exportConform == null)
                    _exportConform = new RelayCommand(
                        param => { SaveFileDialog(param, PdfExtension, PdfFilter, ExportConformPdf); },
                        param => true
                    );
                return _exportConform;
            }
        }

        /// <summary>
        /// Deserialize runs before anything is assigned, so if the file cannot be read or parsed,
        /// Standard and StandardPath keep their previous values and only a message is shown.
        /// </summary>
        private void LoadStandard(String fileName)
        {
            Utils.Log("LoadStandard with file " + fileName);
            try
            {
                Standard = new JavaScriptSerializer().Deserialize<StandardDoc>(File.ReadAllText(fileName));
                ParamConform.StandardPath = fileName;
                OnPropertyChanged("Standard");
                OnPropertyChanged("ParamConform");
            }
            catch (Exception ex)
            {
                MessageBox.Show("Erreur de chargement du fichier " + fileName + " : \n\n " + ex.Message);
            }
        }

        /// <summary>
        /// Writes the report of the conformity window: the first page, then each selected page
        /// (voltage, frequency, dips and swells, harmonics, unbalance).
        /// </summary>
        private void ExportConformPdf(String fileName)
        {
            Utils.Log("ExportConformPdf with file " + fileName);
            try
            {
                Document doc = new Document();
                // The sections are laid out 20 cm wide: A4 with margins of 0.5 cm, which the
                // sections that the builders add carry over.
                PageSetup setup = doc.AddSection().PageSetup;
                setup.PageFormat = PageFormat.A4;
                setup.LeftMargin = setup.RightMargin = Unit.FromCentimeter(0.5);
                BuildFirstPage(doc, StartDateConform, EndDateConform);

                // The position of each builder is the index tested in SelectedPages: 0 voltage, 1
                // frequency, 2 dips and swells, 3 harmonics, 4 unbalance. Reordering this array
                // changes which checkbox controls which page.
                Action<Document, DateTime, DateTime>[] pages = { BuildVoltageSection, BuildFrequencySection,
                    BuildEventSection, BuildHarmoSection, BuildDeseqSection };
                for (int i = 0; i < pages.Length; i++)
                {
                    if (ParamConform.SelectedPages[i])
                        pages[i](doc, StartDateConform, EndDateConform);
                }

                // The argument asks for Unicode text, which the accented French labels need.
                PdfDocumentRenderer renderer = new PdfDocumentRenderer(true);
                renderer.Document = doc;
                renderer.RenderDocument();
                // Errors from rendering or saving are caught below and shown in a message. No
                // partial report is kept open.
                renderer.PdfDocument.Save(fileName);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Erreur lors de l'écriture du rapport " + fileName + " : \n\n " + ex.Message);
            }
        }

        /// <summary>
        /// Only the first frame type list is examined. The file counts as three-phase as soon as
        /// one frame has a positive average voltage on phase B or C. An empty list gives false.
        /// </summary>
        private bool IsFileTriPhase(DataDoc data)
        {
            return data.FramesByType[0].Any(f => f.PhaseB.AvgVoltage > 0 || f.PhaseC.AvgVoltage > 0);
        }

        private void AddConformityText(Paragraph paragraph, bool isConform)
        {
            paragraph.AddFormattedText(isConform ? "Conforme" : "Non conforme").Color = isConform ? Colors.Green : Colors.Red;
        }

        /// <summary>
        /// Every field of the contact that is set, each on its own line.
        /// </summary>
        private void WriteContact(Paragraph paragraph, ContactDoc contact)
        {
            // The order of this array is the printed order. Null or empty fields are skipped, so
            // they leave no blank line.
            String[] fields = { contact.Name, contact.Surname, contact.Company, contact.Phone, contact.Fax, contact.Email,
                contact.Address1, contact.Address2, contact.ZipCode, contact.City, contact.Country };
            foreach (String field in fields.Where(f => !String.IsNullOrEmpty(f)))
            {
                paragraph.AddText(field);
                paragraph.AddLineBreak();
            }
        }

        #endregion
    }
}
