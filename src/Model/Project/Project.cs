using RALRAREX.Application.Calculations;
using RALRAREX.Application.Calculations.Verteilung;
using RALRAREX.Application.Model.Basics;
using RALRAREX.Application.Model.Modifications;
using RALRAREX.Application.Model.Persistence;
using RALRAREX.Application.Model.Primitives;
using RALRAREX.Application.Model.Views;
using RALRAREX.Application.Serializers;
using RALRAREX.Application.UI;
using RALRAREX.Application.UI.Abschirmung;
using RALRAREX.Application.UI.Selection;
using RALRAREX.Application.UI.ViewModel;
using RALRAREX.Application.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Material = RALRAREX.Application.Model.Basics.Material;
using Nuklid = RALRAREX.Application.Model.Basics.Nuklid;

namespace RALRAREX.Application.Model.Project{
    public class Project : IModificationEventEmitter{
        /// <summary>
        /// Extension of the per-Verteilung data files. ProjectSave deletes every file with this
        /// extension in the project folder before it writes the current ones, and SaveVerteilungen
        /// appends it to each freshly generated data file name.
        /// </summary>
        public const string VERTEILUNG_DATEN_EXTENSION = ".ralrarex3dvdat";

        /// <summary>
        /// Receives every change recorded by the nested modification classes until
        /// ProjectModifications.Finish closes the batch. Subscribers attach through the
        /// ModificationFinished event below, which forwards add and remove straight to this
        /// collector.
        /// </summary>
        private readonly ModificationCollector mModificationCollector;

        /// <summary>
        /// Name of the material file that a non-legacy project folder must contain.
        /// InitializeMaterials copies one in on demand, and SaveAs copies it along when the folder
        /// changes.
        /// </summary>
        public const string MATERIALIEN_DATEI = "materialien.txt";

        /// <summary>
        /// Returns every Aufpunkt position that holds an entry for the given Quelle position in its
        /// AktiveQuellePositionen dictionary, whether that entry is true or false, because
        /// SetQuellePositionAktiv adds the reference for any non-null flag. The result is the
        /// manager's live set, so a caller that changes flags while enumerating must copy it first,
        /// as RemoveQuellePositionReferences does with ToArray.
        /// </summary>
        public IEnumerable<IAufpunktPosition> GetAufpunktPositionenMitInaktiverQuellenPosition(IQuellePosition position){
            return mAufpunktPosAktiveQuellePos.GetReferencing(position);
        }

        public bool AufpunkteReadOnly{get; private set;}

        public IEnumerable<IAufpunkt> Aufpunkte => mAufpunkte;
        /// <summary>
        /// Exposed only as IEnumerable through Aufpunkte, so outside code cannot add items
        /// directly; every change goes through AufpunktModifications, which also records it in the
        /// collector.
        /// </summary>
        private readonly List<InternalAufpunkt> mAufpunkte = new List<InternalAufpunkt>();

        /// <summary>
        /// Maps each Quelle position to the Aufpunkt positions that carry an explicit flag for it.
        /// It is kept in step with the AktiveQuellePositionen dictionaries by
        /// SetQuellePositionAktiv and by both removal helpers.
        /// </summary>
        private readonly ReferenceManager<IQuellePosition, IAufpunktPosition> mAufpunktPosAktiveQuellePos = new ReferenceManager<IQuellePosition, IAufpunktPosition>();

        public IEnumerable<IBauteil> Bauteile => mBauteile;
        /// <summary>
        /// List order matters here: AddBauteil inserts at a given index and ReorderBauteil moves
        /// items, and both record a BauteileOrderChanged.
        /// </summary>
        private readonly List<InternalBauteil> mBauteile = new List<InternalBauteil>();

        public string ID{get; private set;}
        public string Name{get; set;}
        public string Folder{get; private set;}
        public bool ReadOnly{get; private set;}
        public bool LegacyFormat{get; private set;}
        public bool AdaptiveFn{get; private set;}

        /// <summary>
        /// Builds the modification front end, selection manager, collector and view calculations
        /// before it touches materials. A cancelled material selection in InitializeMaterials
        /// therefore throws OperationCanceledException out of the constructor, and no Project is
        /// returned. The ID generated here is replaced in FromProjectData when stored data carries
        /// one.
        /// </summary>
        internal Project(string name, string folder, bool legacyFormat, MaterialManager materialManager){
            ID = GenerateId();
            Name = name;
            Folder = folder;
            LegacyFormat = legacyFormat;
            BoundingVolume = new BoxVolume();
            Modify = new ProjectModifications(this);
            SelectionManager = new SelectionManager(new SelectionDependencies());
            mModificationCollector = new ModificationCollector(this);
            ViewModelCalculations = new ViewModelCalculations(this);

            InitializeMaterials(materialManager);
        }

        /// <summary>
        /// Decides where the MaterialManager gets its materials before any project data is loaded,
        /// so material names stored in ProjectData can be resolved by the later load steps.
        /// </summary>
        private void InitializeMaterials(MaterialManager materialManager){
            //legacy-Projekte oder noch nicht gespeicherte Projekte muss man gesondert behandeln
            if(LegacyFormat || String.IsNullOrEmpty(Folder)){
                materialManager.LoadLegacyMaterialSet();
            }else{
                //Projektverzeichnis hat eigene Datei
                string materialienDatei = Path.Combine(Folder, MATERIALIEN_DATEI);
                // The loop runs until the project-local file exists. A failed check or copy only
                // shows an InfoBox and asks again, so the user leaves the loop either by picking a
                // valid file or by cancelling.
                while(!File.Exists(materialienDatei)){
                    string externeMaterialDatei;

                    // Cancelling the selection dialog aborts construction with
                    // OperationCanceledException, which propagates out of Load as well.
                    if(!MaterialAuswahl.TrySelectMaterial(Name, App.MAIN_WINDOW, out externeMaterialDatei)){
                        throw new OperationCanceledException();
                    }

                    //beim Einlesen prüfen
                    try{
                        // The chosen file is validated before it is copied: it must exist,
                        // MaterialReader must be able to read it, and it must contain at least one
                        // material. Each failure becomes an exception that the handler below
                        // catches.
                        if(!File.Exists(externeMaterialDatei)){
                            throw new FileNotFoundException(externeMaterialDatei + " nicht gefunden.");
                        }
                        int anzahlMaterialien = 0;
                        try{
                            anzahlMaterialien = MaterialReader.Read(externeMaterialDatei).Count;
                        }catch(Exception exc){
                            throw new Exception("Der Inhalt der Materialdatei " + externeMaterialDatei + " ist ungültig oder konnte nicht gelesen werden: " + exc.Message);
                        }
                        // A readable but empty file is rejected too, so a project never starts
                        // from this path with zero materials.
                        if(anzahlMaterialien == 0){
                            throw new Exception("Materialdatei " + externeMaterialDatei + " enthält keine Materialien.");
                        }

                        //einfach die Datei reinkopieren
                        File.Copy(externeMaterialDatei, materialienDatei);
                    }catch(Exception exc){
                        // The error is reported but not rethrown, which sends control back to the
                        // while condition and opens another selection dialog.
                        InfoBox.Show("Fehler", "Materialdatei konnte nicht kopiert werden.", "Materialdatei " + externeMaterialDatei + " konnte nicht ins Projektverzeichnis kopiert werden: " + exc.Message, exc.ToString(), null, false);
                    }
                }

                // Reached only once materialienDatei exists, so the manager always loads the
                // project-local copy and never the external file the user picked.
                materialManager.Load(materialienDatei);
            }
        }

        /// <summary>
        /// Moves the project to location, optionally switching format, and copies the files the new
        /// folder needs before Folder changes. The legacy *.dat files are copied when both the old
        /// and the new format are legacy, and materialien.txt is copied whenever the previous
        /// folder had one. FileInfo.CopyTo runs without overwrite, so a .dat file of the same name
        /// already in location makes it throw before anything is saved.
        /// </summary>
        public void SaveAs(string name, string location, bool legacy){
            // Name changes before any copying, so it stays changed even if a copy below throws.
            Name = name;

            //wenn der Ort geändert wird, betrifft es auch die Materialien-Datei
            //mehr noch: wenn es sich um ein Legacy-Projekt handelt, bezieht sich das auch auf die DAT Dateien
            //im Prinzip alles DAT-Dateien im alten Projekt-Verzeichnis neu kopieren
            //im Fehlerfall zu einem späteren Zeitpunkt kann Probs auftreten, aber besser wenig Info als gar keine
            if(LegacyFormat & legacy && Folder != location){
                DirectoryInfo orgDir = new DirectoryInfo(Folder);
                FileInfo[] legacyFiles = orgDir.GetFiles("*.dat");
                foreach(FileInfo fi in legacyFiles){
                    fi.CopyTo(Path.Combine(location, fi.Name));
                }
            }
            // Skipped when the project has no folder yet or the folder does not change. The copy
            // overwrites any materialien.txt that already exists at location.
            if(!String.IsNullOrEmpty(Folder) && Folder != location && File.Exists(Path.Combine(Folder, MATERIALIEN_DATEI))){
                File.Copy(Path.Combine(Folder, MATERIALIEN_DATEI), Path.Combine(location, MATERIALIEN_DATEI), true);
            }

            // Folder and LegacyFormat switch only after the copies, because the copies read from
            // the old Folder. ProjectSave then writes to the new folder. After a switch from
            // legacy to non-legacy, ToProjectData includes the geometry lists for the first time.
            Folder = location;
            LegacyFormat = legacy;

            ProjectSave();
        }

        /// <summary>
        /// Saves into the current Folder. A project created without a folder must be saved with
        /// SaveAs first.
        /// </summary>
        public void Save(){
            if(String.IsNullOrEmpty(Folder)){
                throw new InvalidOperationException("Projekt " + Name + " kann nicht gespeichert werden, da noch kein Verzeichnis als Speicherort festgelegt wurde.");
            }
            ProjectSave();
        }

        /// <summary>
        /// Legacy projects keep their header data in this file beside the legacy files, and Load
        /// reads it back under the same name.
        /// </summary>
        private static string GetLegacyProjectFilePath(string folder){
            return Path.Combine(folder, "legacy.ralrarex3d");
        }

        /// <summary>
        /// File holding the complete ProjectData of a non-legacy project, geometry included.
        /// </summary>
        private static string GetRALRAREX3DProjectFilePath(string folder){
            return Path.Combine(folder, "project.ralrarex3d");
        }

        /// <summary>
        /// Chooses the file by the current LegacyFormat, so after SaveAs switches format the other
        /// file name is the one written.
        /// </summary>
        private string GetProjectFilePath(){
            if(LegacyFormat){
                return GetLegacyProjectFilePath(Folder);
            }else{
                return GetRALRAREX3DProjectFilePath(Folder);
            }
        }

        /// <summary>
        /// Writes the project file first and then replaces the Verteilung data files.
        /// SaveVerteilungen gives every saved Verteilung a new random data file name on each save,
        /// so CleanupVerteilungDaten deletes all old data files before SaveDaten writes the new
        /// ones. If ProjectSerializer.Write throws, cleanup is never reached, and the old data
        /// files still belong to the old project file.
        /// </summary>
        private void ProjectSave(){
            // Built once, so the header file and the SaveDaten calls below work from the same
            // Verteilung objects, including the DatenDatei names generated for them.
            ProjectData projectData = ToProjectData();

            //Header zu schreiben kann auch fehlschlagen
            ProjectSerializer.Write(GetProjectFilePath(), projectData);

            CleanupVerteilungDaten();

            if(projectData.Verteilungen != null){
                foreach(Verteilung verteilung in projectData.Verteilungen){
                    verteilung.SaveDaten(Folder);
                }
            }
        }

        /// <summary>
        /// The legacy check comes first. A legacy folder may also contain legacy.ralrarex3d, whose
        /// header data replaces the name, ID and views, while the geometry from the legacy reader
        /// is copied back over it.
        /// </summary>
        internal static Project Load(string folder, MaterialManager materialResolver, INuklidResolver nuklidResolver){
            // A missing folder fails here, before any format detection or file reading.
            if(!Directory.Exists(folder)){
                throw new DirectoryNotFoundException($"Das Projektverzeichnis '{folder}' existiert nicht.");
            }

            ProjectData projectData;
            bool legacyFormat;

            // Format detection is left to LegacyProjectReader. A folder it does not accept must
            // contain project.ralrarex3d, or the load fails in the branch below.
            if(LegacyProjectReader.IsLegacyProject(folder)){
                try{
                    projectData = LegacyProjectReader.Load(folder);
                }catch(Exception exc){
                    throw new Exception($"Das Projekt (im Legacy-Format) in Verzeichnis '{folder}' konnte nicht geladen werden: {exc.Message}.", exc);
                }

                string legacyProjectFile = GetLegacyProjectFilePath(folder);
                if(File.Exists(legacyProjectFile)){
                    //Header mit eigener Datei ergänzen
                    ProjectData legacyProjectData = projectData;

                    try{
                        projectData = ProjectSerializer.Load(legacyProjectFile);
                    }catch(Exception exc){
                        throw new Exception("Die Projekt-Zusatzdatei '" + legacyProjectFile + "' konnte nicht geladen werden: " + exc.Message + ".", exc);
                    }

                    // Verteilungen, Sichtbereiche, AdaptiveFn and AktuellerSichtbereich are
                    // therefore taken from the header file. Without that file, a legacy project
                    // has whatever the legacy reader supplies for them.
                    projectData.Aufpunkte = legacyProjectData.Aufpunkte;
                    projectData.Quellen = legacyProjectData.Quellen;
                    projectData.Bauteile = legacyProjectData.Bauteile;
                    projectData.Positionen = legacyProjectData.Positionen;
                }
                legacyFormat = true;
            }else{
                string ralrarex3dProjectFile = GetRALRAREX3DProjectFilePath(folder);
                try{
                    projectData = ProjectSerializer.Load(ralrarex3dProjectFile);
                    legacyFormat = false;
                }catch(Exception exc){
                    throw new Exception("Die Projektdatei '" + ralrarex3dProjectFile + "' konnte nicht geladen werden: " + exc.Message + ".", exc);
                }
            }

            // Verteilung data files are read before the Project is constructed, so a missing or
            // unreadable data file fails the whole load before the material file is resolved.
            try{
                if(projectData.Verteilungen != null){
                    foreach(Verteilung verteilung in projectData.Verteilungen){
                        verteilung.LoadDaten(folder);
                    }
                }
            }catch(Exception exc){
                throw new Exception($"Das Projekt (im Legacy-Format) in Verzeichnis '{folder}' konnte nicht geladen werden: {exc.Message}.", exc);
            }

            // Constructing the Project resolves materials first, possibly prompting the user,
            // because FromProjectData needs the MaterialManager to turn stored material names into
            // Material objects.
            Project p = new Project(projectData.Name, folder, legacyFormat, materialResolver);
            p.FromProjectData(projectData, materialResolver, nuklidResolver);
            return p;
        }

        internal ProjectModifications Modify{get; private set;}

        /// <summary>
        /// Forwards subscriptions to the collector, so handlers are called through the collector
        /// when a batch finishes, not through Project itself.
        /// </summary>
        public event ApplyModifications ModificationFinished{
            add{mModificationCollector.ModificationFinished += value;}
            remove{mModificationCollector.ModificationFinished -= value;}
        }

        public BoxVolume BoundingVolume{get; private set;}

        public SelectionManager SelectionManager{get;}

        public ViewModelCalculations ViewModelCalculations{get;}

        /// <summary>
        /// Set from outside after construction. While it is null, Finish skips the scheduler
        /// notification; this is the case throughout Load, because FromProjectData runs immediately
        /// after the constructor.
        /// </summary>
        public Scheduler VerteilungsBerechnungScheduler{get; set;}

        /// <summary>
        /// Produces 32 hexadecimal characters, the Guid's default string with its hyphens removed.
        /// </summary>
        private static string GenerateId(){
            return Guid.NewGuid().ToString().Replace("-", "");
        }

        /// <summary>
        /// Replays stored data through the modification API in dependency order. Bauteile come
        /// first. Positionen come next, because their resolver is needed by Quellen and Aufpunkte.
        /// Quellen follow, because their position lookup is needed for the Aufpunkt flags.
        /// Aufpunkte, Verteilungen and Sichtbereiche come last. Every call records changes in the
        /// collector, and the final Finish(true) closes them as one batch.
        /// </summary>
        private void FromProjectData(ProjectData projectData, MaterialManager materialManager, INuklidResolver nuklidResolver){
            // Stored data without an ID gets a fresh one, which the next save writes out.
            ID = projectData.ID ?? GenerateId();
            Name = projectData.Name;
            LoadBauteile(projectData.Bauteile, materialManager);
            PositionResolver positionResolver = LoadPositionen(projectData.Positionen, materialManager);
            Func<string, string, IQuellePosition> quellePositionResolver = LoadQuellen(projectData.Quellen, nuklidResolver, materialManager, positionResolver);
            LoadAufpunkte(projectData.Aufpunkte, materialManager, positionResolver, quellePositionResolver);
            LoadVerteilungen(projectData.Verteilungen);
            LoadSichtbereiche(projectData.Sichtbereiche);
            // The current Sichtbereich is stored by name only. If no Sichtbereich has that name,
            // FirstOrDefault yields null, and SelectSichtbereich returns without a change because
            // CurrentSichtbereich is still null at this point.
            if(projectData.AktuellerSichtbereich != null){
                ISichtbereich aktuellerSichtbereich = Sichtbereiche.FirstOrDefault(sb => Equals(sb.Name, projectData.AktuellerSichtbereich));
                Modify.Sichtbereiche.SelectSichtbereich(aktuellerSichtbereich);
            }
            // Assigned directly rather than through SetAdaptiv, so loading records no
            // AdaptiveModeChanged. A missing value loads as false.
            AdaptiveFn = projectData.AdaptiveFn.GetValueOrDefault();
            // initialLoading skips the dirty marking, so Verteilungen restored as Valid with their
            // data keep that status even though loading recorded many additions.
            Modify.Finish(true);
        }

        /// <summary>
        /// Legacy projects write only header data, because Load takes their geometry from the
        /// legacy files. Verteilungen, Sichtbereiche and the current Sichtbereich name are written
        /// in both formats.
        /// </summary>
        private ProjectData ToProjectData(){
            var projectData = new ProjectData{
                ID = ID,
                Name = Name,
                AdaptiveFn = AdaptiveFn,
            };
            if(!LegacyFormat){
                projectData.Aufpunkte = SaveAufpunkte();
                projectData.Bauteile = SaveBauteile();
                projectData.Quellen = SaveQuellen();
                projectData.Positionen = SavePositionen();
            }
            projectData.Verteilungen = SaveVerteilungen();
            projectData.Sichtbereiche = SaveSichtbereiche();
            // Stored by name only and matched back by name in FromProjectData; with duplicate
            // names, the first one in the name-sorted list wins on load.
            projectData.AktuellerSichtbereich = CurrentSichtbereich?.Name;
            return projectData;
        }

        /// <summary>
        /// Writes each Sichtbereich as its name and six coordinates, in the list's name-sorted
        /// order; LoadSichtbereiche sorts again on every add anyway.
        /// </summary>
        private List<Sichtbereich> SaveSichtbereiche(){
            var sichtbereiche = new List<Sichtbereich>();
            foreach(ISichtbereich sichtbereich in Sichtbereiche){
                sichtbereiche.Add(new Sichtbereich{
                    Name = sichtbereich.Name,
                    MinX = sichtbereich.Min.X,
                    MinY = sichtbereich.Min.Y,
                    MinZ = sichtbereich.Min.Z,
                    MaxX = sichtbereich.Max.X,
                    MaxY = sichtbereich.Max.Y,
                    MaxZ = sichtbereich.Max.Z,
                });
            }
            return sichtbereiche;
        }

        /// <summary>
        /// Copies every Verteilung's settings. Computed data goes along only when it exists and the
        /// status is Valid, so a Dirty, NoData or Calculating Verteilung is saved without data and
        /// loads back in the NoData status that AddVerteilung sets.
        /// </summary>
        private List<Verteilung> SaveVerteilungen(){
            var verteilungen = new List<Verteilung>();
            foreach(IVerteilung verteilung in Verteilungen){
                // Adaptiv is written only when true and as null otherwise; LoadVerteilungen turns
                // null back into false with GetValueOrDefault.
                var verteilungData = new Verteilung{
                    Name = verteilung.Name,
                    X = verteilung.X,
                    Y = verteilung.Y,
                    Z = verteilung.Z,
                    Dim1 = verteilung.Dim1,
                    Dim2 = verteilung.Dim2,
                    Aufloesung = verteilung.Aufloesung,
                    Dimensionen = verteilung.Dimensionen,
                    Sichtbar = verteilung.Visible,
                    Adaptiv = verteilung.Adaptiv ? true : (bool?)null,
                    Raumkorrektur = verteilung.Raumkorrektur,
                    Zeit = verteilung.Zeit,
                };
                if(verteilung.Daten != null && verteilung.Status == VerteilungStatus.Valid){
                    // A new random name is generated on every save, which is why ProjectSave
                    // deletes all data files of this extension before writing.
                    verteilungData.DatenDatei = "v" + Path.GetRandomFileName() + VERTEILUNG_DATEN_EXTENSION;
                    verteilungData.Daten = verteilung.Daten;
                    verteilungData.DatenWidth = verteilung.DatenWidth;
                }
                verteilungen.Add(verteilungData);
            }
            return verteilungen;
        }

        /// <summary>
        /// Deletes every file in Folder that has the data file extension, including files that no
        /// project file names. Nothing happens when the project has no folder yet.
        /// </summary>
        private void CleanupVerteilungDaten(){
            if(String.IsNullOrEmpty(Folder)){
                return;
            }
            DirectoryInfo dir = new DirectoryInfo(Folder);
            foreach(FileInfo fi in dir.GetFiles("*" + VERTEILUNG_DATEN_EXTENSION)){
                fi.Delete();
            }
        }

        /// <summary>
        /// The positionen buffer is reused for every Quelle. This works because ToArray copies it
        /// into quelleData before Clear empties it for the next Quelle.
        /// </summary>
        private List<Quelle> SaveQuellen(){
            var quellen = new List<Quelle>();
            var positionen = new List<QuellePosition>();
            foreach(IQuelle quelle in Quellen){
                // The nuclide is stored by name and resolved again by LoadQuellen, which may
                // replace it with the same name with or without a trailing plus sign.
                var quelleData = new Quelle{
                    Name = quelle.Name,
                    Nuklid = quelle.Nuklid.Name,
                    Aktivitaet = quelle.Aktivitaet,
                    RedFaktor = quelle.RedFaktor,
                    AnzahlProTag = quelle.AnzahlProTag,
                };
                positionen.Clear();
                foreach(IQuellePosition qpos in quelle.Positionen){
                    // Positions are referenced by name, so LoadQuellen links the entry back
                    // through PositionResolver; a name it cannot resolve drops the entry with a
                    // warning.
                    positionen.Add(new QuellePosition{
                        Position = qpos.Position.Name,
                        AufenthaltszeitMin = qpos.AufenthaltszeitMin,
                        VersatzzeitMin = qpos.VersatzzeitMin,
                        Abschirmung = Convert(qpos.Abschirmung),
                    });
                }
                quelleData.Abschirmung = Convert(quelle.Abschirmung);
                quelleData.Positionen = positionen.ToArray();
                quellen.Add(quelleData);
            }
            return quellen;
        }

        /// <summary>
        /// Positions must be stored and loaded before Quellen and Aufpunkte, because both refer to
        /// them by Name rather than by object.
        /// </summary>
        private List<Position> SavePositionen(){
            var positionen = new List<Position>();
            foreach(IPosition position in Positionen){
                positionen.Add(new Position{
                    Name = position.Name,
                    Abschirmung = Convert(position.Abschirmung),
                    X = position.X,
                    Y = position.Y,
                    Z = position.Z,
                });
            }
            return positionen;
        }

        /// <summary>
        /// Maps a shielding to its stored form by material name and thickness. Null stays null, and
        /// the load methods read a null as no shielding.
        /// </summary>
        private static Persistence.Abschirmung Convert(IAbschirmung abschirmung){
            if(abschirmung == null){
                return null;
            }
            return new Persistence.Abschirmung{Material = abschirmung.Material.Name, Dicke = abschirmung.Dicke};
        }

        /// <summary>
        /// Splits each Aufpunkt position's flag dictionary into two lists of references by Quelle
        /// name and Position name. Entries with false go to InaktiveQuellePositionen, and entries
        /// with true go to AktiveQuellePositionen. A null dictionary gives null for both lists.
        /// </summary>
        private List<Aufpunkt> SaveAufpunkte(){
            var aufpunkte = new List<Aufpunkt>();
            var positionen = new List<AufpunktPosition>();
            foreach(IAufpunkt aufpunkt in Aufpunkte){
                var aufpunktData = new Aufpunkt{
                    Name = aufpunkt.Name,
                    Typ = aufpunkt.Typ,
                    DLgrenz_mSvPerAnno = aufpunkt.DLgrenz_mSvPerAnno,
                    DLgrenz_µSvPerHour = aufpunkt.DLgrenz_µSvPerHour,
                };
                positionen.Clear();
                foreach(IAufpunktPosition apos in aufpunkt.Positionen){
                    // Stay time is held in hours in memory and written in minutes. For example,
                    // 1.5 h is saved as 90, and LoadAufpunkte divides by 60 to get 1.5 back.
                    positionen.Add(new AufpunktPosition{
                        Position = apos.Position.Name,
                        AufenthaltszeitMin = apos.AufenthaltszeitH * 60,
                        InaktiveQuellePositionen = apos.AktiveQuellePositionen?.Where(kvp => !kvp.Value).Select(kvp => new QuellePositionReference(kvp.Key.Quelle.Name, kvp.Key.Position.Name)).ToList(),
                        AktiveQuellePositionen = apos.AktiveQuellePositionen?.Where(kvp => kvp.Value).Select(kvp => new QuellePositionReference(kvp.Key.Quelle.Name, kvp.Key.Position.Name)).ToList(),
                    });
                }
                aufpunktData.Positionen = positionen.ToArray();
                aufpunkte.Add(aufpunktData);
            }
            return aufpunkte;
        }

        /// <summary>
        /// Unterbauteile stays null for a Bauteil without children, because the list is created
        /// only for the first child; LoadBauteile skips a null list.
        /// </summary>
        private List<Bauteil> SaveBauteile(){
            var bauteile = new List<Bauteil>();
            foreach(IBauteil bauteil in Bauteile){
                var bauteilData = new Bauteil{
                    Name = bauteil.Name,
                    X = bauteil.X,
                    Y = bauteil.Y,
                    Z = bauteil.Z,
                    dX = bauteil.dX,
                    dY = bauteil.dY,
                    dZ = bauteil.dZ,
                    Material = bauteil.Material.Name,
                    Dicke = bauteil.Dicke,
                    Dichte = bauteil.Dichte,
                    WinkelX = bauteil.WinkelX,
                    WinkelY = bauteil.WinkelY,
                    WinkelZ = bauteil.WinkelZ,
                };
                foreach(IUnterbauteil unterbauteil in bauteil.Unterbauteile){
                    if(bauteilData.Unterbauteile == null){
                        bauteilData.Unterbauteile = new List<Unterbauteil>();
                    }
                    bauteilData.Unterbauteile.Add(new Unterbauteil{
                        Name = unterbauteil.Name,
                        X = unterbauteil.X,
                        Y = unterbauteil.Y,
                        Z = unterbauteil.Z,
                        dX = unterbauteil.dX,
                        dY = unterbauteil.dY,
                        dZ = unterbauteil.dZ,
                        Material = unterbauteil.Material.Name,
                        Dicke = unterbauteil.Dicke,
                        Dichte = unterbauteil.Dichte,
                        WinkelX = unterbauteil.WinkelX,
                        WinkelY = unterbauteil.WinkelY,
                        WinkelZ = unterbauteil.WinkelZ,
                    });
                }
                bauteile.Add(bauteilData);
            }
            return bauteile;
        }

        /// <summary>
        /// Every add re-sorts the list by name, so the loaded order follows the names rather than
        /// the file order.
        /// </summary>
        private void LoadSichtbereiche(List<Sichtbereich> sichtbereiche){
            if(sichtbereiche == null){
                return;
            }
            foreach(Sichtbereich sichtbereich in sichtbereiche){
                Modify.Sichtbereiche.AddSichtbereich(sichtbereich.Name, new Vector(sichtbereich.MinX, sichtbereich.MinY, sichtbereich.MinZ), new Vector(sichtbereich.MaxX, sichtbereich.MaxY, sichtbereich.MaxZ));
            }
        }

        /// <summary>
        /// AddVerteilung starts each Verteilung as NoData and normalizes Zeit. Stored data is then
        /// attached and the status set to Valid with progress 1, so only Verteilungen that were
        /// saved with data come back usable.
        /// </summary>
        private void LoadVerteilungen(List<Verteilung> verteilungen){
            if(verteilungen == null){
                return;
            }
            foreach(Verteilung verteilungData in verteilungen){
                IVerteilung verteilung = Modify.Verteilungen.AddVerteilung(verteilungData.Name, new Vector(verteilungData.X, verteilungData.Y, verteilungData.Z), verteilungData.Dimensionen, verteilungData.Dim1, verteilungData.Dim2, verteilungData.Aufloesung, verteilungData.Sichtbar, verteilungData.Raumkorrektur, verteilungData.Adaptiv.GetValueOrDefault(), verteilungData.Zeit);
                if(verteilungData.Daten != null){
                    Modify.Verteilungen.SetBerechneteDaten(verteilung, verteilungData.Daten, verteilungData.DatenWidth);
                    Modify.Verteilungen.SetStatus(verteilung, VerteilungStatus.Valid, 1);
                }
            }
        }

        /// <summary>
        /// An Aufpunkt is always created, even when it has no positions or none of them resolve.
        /// Position entries that name an unknown Position are skipped with a warning, and their
        /// flags are not read.
        /// </summary>
        private void LoadAufpunkte(List<Aufpunkt> aufpunkte, IMaterialResolver materialResolver, PositionResolver positionResolver, Func<string, string, IQuellePosition> quellePositionResolver){
            if(aufpunkte == null){
                return;
            }
            foreach(Aufpunkt aufpunktData in aufpunkte){
                if(aufpunktData.Positionen == null || aufpunktData.Positionen.Length == 0){
                    App.LOG.WarnFormat("Aufpunkt '{0}' hat keine Positionen zugeordnet.", aufpunktData.Name);
                }
                IAufpunkt aufpunkt = Modify.Aufpunkte.AddAufpunkt(aufpunktData.Name, aufpunktData.Typ, aufpunktData.DLgrenz_µSvPerHour, aufpunktData.DLgrenz_mSvPerAnno);
                foreach(AufpunktPosition aposData in aufpunktData.Positionen ?? new AufpunktPosition[0]){
                    IPosition position = positionResolver.Resolve(aposData.Position);
                    if(position == null){
                        App.LOG.Warn("Aufpunkt '" + aufpunktData.Name + "' verweist auf unbekannte Position '" + aposData.Position + "'.");
                        continue;
                    }
                    IAufpunktPosition apos = Modify.Aufpunkte.AddPosition(aufpunkt, position);
                    // Stored minutes become hours: 90 becomes 1.5.
                    Modify.Aufpunkte.SetPositionZeit(apos, aposData.AufenthaltszeitMin / 60);
                    // Inactive flags are applied before active ones, so a Quelle position listed
                    // in both ends up active: SetQuellePositionAktiv with true overwrites the
                    // earlier false.
                    if(aposData.InaktiveQuellePositionen != null){
                        foreach(QuellePositionReference reference in aposData.InaktiveQuellePositionen){
                            IQuellePosition qpos = quellePositionResolver(reference.Quelle, reference.Position);
                            if(qpos == null){
                                App.LOG.Warn("Aufpunkt-Position '" + aufpunktData.Name + " - " + aposData.Position + "' verweist auf unbekannte (inaktiv markierte) Quellen-Position '" + reference.Quelle + " - " + reference.Position + "'.");
                            }else{
                                Modify.Aufpunkte.SetQuellePositionAktiv(apos, qpos, false);
                            }
                        }
                    }
                    if(aposData.AktiveQuellePositionen != null){
                        foreach(QuellePositionReference reference in aposData.AktiveQuellePositionen){
                            IQuellePosition qpos = quellePositionResolver(reference.Quelle, reference.Position);
                            if(qpos == null){
                                App.LOG.Warn("Aufpunkt-Position '" + aufpunktData.Name + " - " + aposData.Position + "' verweist auf unbekannte (aktiv markierte) Quellen-Position '" + reference.Quelle + " - " + reference.Position + "'.");
                            }else{
                                Modify.Aufpunkte.SetQuellePositionAktiv(apos, qpos, true);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns a resolver filled in file order, so Quellen and Aufpunkte can look Positions up
        /// by name. With no stored positions the resolver stays empty.
        /// </summary>
        private PositionResolver LoadPositionen(List<Position> positionen, IMaterialResolver materialResolver){
            var positionResolver = new PositionResolver();
            if(positionen == null){
                return positionResolver;
            }
            foreach(Position positionData in positionen){
                IPosition position = Modify.Positionen.AddPosition(positionData.Name, positionData.X, positionData.Y, positionData.Z);
                if(positionData.Abschirmung != null){
                    Material material = materialResolver.GetMaterial(positionData.Abschirmung.Material);
                    Modify.Positionen.SetAbschirmung(position, material, positionData.Abschirmung.Dicke);
                }
                positionResolver.AddPosition(position);
            }
            return positionResolver;
        }

        /// <summary>
        /// Creates the Quellen with their shieldings and positions. It returns a lookup from Quelle
        /// name and Position name to the created Quelle position, which LoadAufpunkte uses to
        /// restore the active and inactive flags. With no stored Quellen, the lookup always returns
        /// null.
        /// </summary>
        private Func<string, string, IQuellePosition> LoadQuellen(List<Quelle> quellen, INuklidResolver nuklidResolver, IMaterialResolver materialResolver, PositionResolver positionResolver){
            if(quellen == null){
                return (q, p) => null;
            }
            // Holds substitutions only, so a second Quelle with the same unknown nuclide name
            // reuses the replacement without another failed lookup.
            var ersetzteNuklide = new Dictionary<string, Nuklid>();
            var qposLookup = new Dictionary<string, Dictionary<string, IQuellePosition>>();
            foreach(Quelle quelleData in quellen){
                Nuklid nuklid;
                if(!ersetzteNuklide.TryGetValue(quelleData.Nuklid, out nuklid)){
                    nuklid = nuklidResolver.TryGetNuklid(quelleData.Nuklid);
                }
                // An unknown name is retried with its trailing plus sign toggled: a name X is
                // retried as X+, and X+ as X. If that also fails, the Quelle is skipped, none of
                // its positions enter the lookup, and Aufpunkt flags that refer to them log
                // warnings later.
                if(nuklid == null){
                    string ersatzNuklid;
                    if(quelleData.Nuklid.EndsWith("+")){
                        ersatzNuklid = quelleData.Nuklid.Substring(0, quelleData.Nuklid.Length - 1);
                    }else{
                        ersatzNuklid = quelleData.Nuklid + "+";
                    }
                    nuklid = nuklidResolver.TryGetNuklid(ersatzNuklid);
                    if(nuklid != null){
                        ersetzteNuklide[quelleData.Nuklid] = nuklid;
                        App.LOG.InfoFormat("Nuklid {0} wird durch {1} ersetzt.", quelleData.Nuklid, nuklid.Name);
                    }else{
                        App.LOG.WarnFormat("Nuklid {0} wurde nicht gefunden für Quelle '{1}'. Quelle wird nicht geladen.", quelleData.Nuklid, quelleData.Name);
                        continue;
                    }
                }
                if(quelleData.Positionen == null || quelleData.Positionen.Length == 0){
                    App.LOG.WarnFormat("Quelle '{0}' hat keine Positionen zugeordnet.", quelleData.Name);
                }
                // A missing AnzahlProTag or RedFaktor defaults to 1.
                IQuelle quelle = Modify.Quellen.AddQuelle(quelleData.Name, nuklid, quelleData.Aktivitaet, quelleData.AnzahlProTag.GetValueOrDefault(1), quelleData.RedFaktor.GetValueOrDefault(1));
                if(quelleData.Abschirmung != null){
                    Material material = materialResolver.GetMaterial(quelleData.Abschirmung.Material);
                    Modify.Quellen.SetAbschirmung(quelle, material, quelleData.Abschirmung.Dicke);
                }
                var quellePositionen = new Dictionary<string, IQuellePosition>();
                foreach(QuellePosition qposData in quelleData.Positionen ?? new QuellePosition[0]){
                    IPosition position = positionResolver.Resolve(qposData.Position);
                    if(position == null){
                        App.LOG.Warn("Quelle '" + quelleData.Name + "' verweist auf unbekannte Position '" + qposData.Position + "'.");
                        continue;
                    }
                    IQuellePosition qpos = Modify.Quellen.AddPosition(quelle, position);
                    Modify.Quellen.SetPositionsZeiten(qpos, qposData.VersatzzeitMin, qposData.AufenthaltszeitMin);
                    if(qposData.Abschirmung != null){
                        Material material = materialResolver.GetMaterial(qposData.Abschirmung.Material);
                        Modify.Quellen.SetAbschirmung(qpos, material, qposData.Abschirmung.Dicke);
                    }
                    // Keyed by the stored position name. If a Quelle lists the same Position
                    // twice, both Quelle positions are created, but the lookup keeps only the
                    // later one.
                    quellePositionen[qposData.Position] = qpos;
                }
                // A later Quelle with the same name replaces the earlier one's entry in the
                // lookup.
                qposLookup[quelleData.Name] = quellePositionen;
            }
            // The closure keeps qposLookup alive after loading and returns null when either the
            // Quelle name or the Position name is unknown.
            return (q, p) => {
                if(!qposLookup.TryGetValue(q, out var quellePositionen)){
                    return null;
                }
                if(!quellePositionen.TryGetValue(p, out var qpos)){
                    return null;
                }
                return qpos;
            };
        }

        /// <summary>
        /// int.MaxValue as the insert index appends, because AddBauteil and AddUnterbauteil clamp
        /// it to the current count. Materials are resolved by name, and the add methods throw if
        /// the resolver returns null.
        /// </summary>
        private void LoadBauteile(List<Bauteil> bauteile, IMaterialResolver materialResolver){
            if(bauteile == null){
                return;
            }
            foreach(Bauteil bauteilData in bauteile){
                IBauteil bauteil = Modify.Bauteile.AddBauteil(bauteilData.Name, materialResolver.GetMaterial(bauteilData.Material), new Vector(bauteilData.X, bauteilData.Y, bauteilData.Z), new Vector(bauteilData.dX, bauteilData.dY, bauteilData.dZ), bauteilData.Dicke, bauteilData.Dichte, int.MaxValue);
                if(bauteilData.Unterbauteile != null){
                    foreach(Unterbauteil unterbauteilData in bauteilData.Unterbauteile){
                        Modify.Bauteile.AddUnterbauteil(bauteil, unterbauteilData.Name, materialResolver.GetMaterial(unterbauteilData.Material), new Vector(unterbauteilData.X, unterbauteilData.Y, unterbauteilData.Z), new Vector(unterbauteilData.dX, unterbauteilData.dY, unterbauteilData.dZ), unterbauteilData.Dicke, unterbauteilData.Dichte, int.MaxValue);
                    }
                }
            }
        }

        /// <summary>
        /// Shielding value used for positions, Quellen and Quelle positions. The SetAbschirmung
        /// methods replace the whole object rather than editing the existing one.
        /// </summary>
        private class Abschirmung : IAbschirmung{
            public Abschirmung(Material material, double dickeM){
                Material = material;
                Dicke = dickeM;
            }

            public Material Material{get; set;}
            public double Dicke{get; set;}
        }

        /// <summary>
        /// mPositionen is public so that AufpunktModifications can add and remove children; other
        /// code sees it only as IEnumerable through Positionen.
        /// </summary>
        private class InternalAufpunkt : IAufpunkt{
            public string Name{get; set;}
            public IEnumerable<IAufpunktPosition> Positionen => mPositionen;
            public AufpunktTyp Typ{get; set;}
            public double DLgrenz_µSvPerHour{get; set;}
            public double? DLgrenz_mSvPerAnno{get; set;}

            public List<InternalAufpunktPosition> mPositionen = new List<InternalAufpunktPosition>();

            public override string ToString(){
                return Name;
            }
        }

        /// <summary>
        /// AktiveQuellePositionen holds explicit flags per Quelle position, and a missing entry
        /// means no flag. GetDLmax skips positions flagged false and may skip unflagged ones when
        /// nothing shields them. SetQuellePositionAktiv sets the dictionary to null rather than
        /// leaving it empty.
        /// </summary>
        private class InternalAufpunktPosition : IAufpunktPosition{
            public InternalAufpunktPosition(IAufpunkt parent){
                Aufpunkt = parent;
            }

            public IAufpunkt Aufpunkt{get; private set;}
            public IPosition Position{get; set;}
            public double AufenthaltszeitH{get; set;}

            public IAbschirmung Abschirmung{get; set;}
            public Dictionary<IQuellePosition, bool> AktiveQuellePositionen{get; set;}
        }

        /// <summary>
        /// Each method changes the private Aufpunkt objects and then records an AufpunktChanged or
        /// AufpunktPositionChanged flag. Position links are mirrored in mAufpunktPosReferences, so
        /// later changes to a Position can find the Aufpunkt positions that depend on it.
        /// </summary>
        private class AufpunktModifications : IAufpunktModification{
            private readonly Project mProject;

            public AufpunktModifications(Project project){
                mProject = project;
            }

            /// <summary>
            /// A null name is stored as an empty string.
            /// </summary>
            public IAufpunkt AddAufpunkt(string name, AufpunktTyp typ, double dlGrenz_uSvHour, double? dlGrenz_mSvAnno){
                var aufpunkt = new InternalAufpunkt{
                    Name = name ?? "",
                    Typ = typ,
                    DLgrenz_mSvPerAnno = dlGrenz_mSvAnno,
                    DLgrenz_µSvPerHour = dlGrenz_uSvHour,
                };

                mProject.mAufpunkte.Add(aufpunkt);
                mProject.mModificationCollector.Modify<AufpunktChanged>(aufpunkt).Added = true;
                return aufpunkt;
            }

            /// <summary>
            /// Registers the new child under its Position in mAufpunktPosReferences, which lets
            /// PositionModifications.SetKoordinaten flag it later. The parent gets an unspecific
            /// change and the child an Added flag.
            /// </summary>
            public IAufpunktPosition AddPosition(IAufpunkt aufpunkt, IPosition position){
                if(aufpunkt == null){
                    throw new ArgumentNullException(nameof(aufpunkt));
                }

                // The cast accepts only Aufpunkte created by this Project; any other IAufpunkt
                // implementation throws InvalidCastException.
                var parent = (InternalAufpunkt)aufpunkt;
                var child = new InternalAufpunktPosition(parent){
                    Position = position,
                };
                parent.mPositionen.Add(child);
                mProject.mModificationCollector.Modify<AufpunktChanged>(parent).UnspecificChange = true;
                mProject.mModificationCollector.Modify<AufpunktPositionChanged>(child).Added = true;
                mProject.mAufpunktPosReferences.AddReference(position, child);
                return child;
            }

            /// <summary>
            /// Takes the Aufpunkt out of the list first and then removes each of its positions from
            /// both reference managers. The positions stay in the removed Aufpunkt's own list.
            /// </summary>
            public void RemoveAufpunkt(IAufpunkt aufpunkt){
                if(aufpunkt == null){
                    throw new ArgumentNullException(nameof(aufpunkt));
                }
                if(!mProject.mAufpunkte.Remove((InternalAufpunkt)aufpunkt)){
                    throw new Exception($"Der Aufpunkt '{aufpunkt.Name}' konnte nicht entfernt werden, da er nicht gefunden wurde.");
                }

                mProject.mModificationCollector.Modify<AufpunktChanged>(aufpunkt).Removed = true;

                foreach(IAufpunktPosition apos in aufpunkt.Positionen){
                    RemoveAufpunktPositionReferences(apos);
                }
            }

            /// <summary>
            /// Removes both kinds of reference an Aufpunkt position holds: its link to a Position
            /// and its flag entries for Quelle positions. The flag dictionary itself is left
            /// unchanged.
            /// </summary>
            private void RemoveAufpunktPositionReferences(IAufpunktPosition apos){
                mProject.mAufpunktPosReferences.RemoveReference(apos.Position, apos);
                if(apos.AktiveQuellePositionen != null){
                    foreach(IQuellePosition quellenPos in apos.AktiveQuellePositionen.Keys){
                        mProject.mAufpunktPosAktiveQuellePos.RemoveReference(quellenPos, apos);
                    }
                }
            }

            /// <summary>
            /// Throws if the position's own Aufpunkt no longer contains it. Otherwise it records
            /// changes on the parent and the child and then drops the references.
            /// </summary>
            public void RemovePosition(IAufpunktPosition aufpunktPosition){
                if(aufpunktPosition == null){
                    throw new ArgumentNullException(nameof(aufpunktPosition));
                }
                var child = (InternalAufpunktPosition)aufpunktPosition;
                IAufpunkt parent = child.Aufpunkt;
                if(!((InternalAufpunkt)parent).mPositionen.Remove(child)){
                    throw new Exception($"Die Aufpunktposition '{child.Position.Name}' konnte nicht entfernt werden, da sie nicht gefunden wurde.");
                }

                mProject.mModificationCollector.Modify<AufpunktChanged>(parent).UnspecificChange = true;
                mProject.mModificationCollector.Modify<AufpunktPositionChanged>(child).Removed = true;
                RemoveAufpunktPositionReferences(aufpunktPosition);
            }

            public void SetGrenzwerte(IAufpunkt aufpunkt, double? dlGrenzPerAnno, double dlGrenzPerHour){
                if(aufpunkt == null){
                    throw new ArgumentNullException(nameof(aufpunkt));
                }

                ((InternalAufpunkt)aufpunkt).DLgrenz_mSvPerAnno = dlGrenzPerAnno;
                ((InternalAufpunkt)aufpunkt).DLgrenz_µSvPerHour = dlGrenzPerHour;
                mProject.mModificationCollector.Modify<AufpunktChanged>(aufpunkt).UnspecificChange = true;
            }

            public void SetName(IAufpunkt aufpunkt, string name){
                if(aufpunkt == null){
                    throw new ArgumentNullException(nameof(aufpunkt));
                }

                ((InternalAufpunkt)aufpunkt).Name = name;
                mProject.mModificationCollector.Modify<AufpunktChanged>(aufpunkt).NameChanged = true;
            }

            /// <summary>
            /// ChangeReference runs before the assignment because it needs the old Position. If the
            /// property were set first, old and new would be the same object, and ChangeReference
            /// would return without moving the reference.
            /// </summary>
            public void SetPosition(IAufpunktPosition aufpunktPosition, IPosition position){
                if(aufpunktPosition == null){
                    throw new ArgumentNullException(nameof(aufpunktPosition));
                }

                mProject.mAufpunktPosReferences.ChangeReference(aufpunktPosition, aufpunktPosition.Position, position);

                ((InternalAufpunktPosition)aufpunktPosition).Position = position;
                mProject.mModificationCollector.Modify<AufpunktChanged>(aufpunktPosition.Aufpunkt).UnspecificChange = true;
                mProject.mModificationCollector.Modify<AufpunktPositionChanged>(aufpunktPosition).UnspecificChange = true;
            }

            /// <summary>
            /// Takes hours. Only the position is flagged, not its Aufpunkt.
            /// </summary>
            public void SetPositionZeit(IAufpunktPosition aufpunktPosition, double aufenthaltszeitH){
                if(aufpunktPosition == null){
                    throw new ArgumentNullException(nameof(aufpunktPosition));
                }

                ((InternalAufpunktPosition)aufpunktPosition).AufenthaltszeitH = aufenthaltszeitH;
                mProject.mModificationCollector.Modify<AufpunktPositionChanged>(aufpunktPosition).UnspecificChange = true;
            }

            public void SetTyp(IAufpunkt aufpunkt, AufpunktTyp typ){
                if(aufpunkt == null){
                    throw new ArgumentNullException(nameof(aufpunkt));
                }

                ((InternalAufpunkt)aufpunkt).Typ = typ;
                mProject.mModificationCollector.Modify<AufpunktChanged>(aufpunkt).UnspecificChange = true;
            }

            /// <summary>
            /// Sets a three-state flag. True or false stores an entry and a reference in
            /// mAufpunktPosAktiveQuellePos; null removes both. An unchanged value returns before
            /// anything is recorded. Example: on a position with no dictionary, true creates a
            /// dictionary holding {q: true} and adds a reference. A later null removes the entry,
            /// finds the dictionary empty and resets it to null, so this method never leaves it
            /// empty.
            /// </summary>
            public void SetQuellePositionAktiv(IAufpunktPosition aufpunktPosition, IQuellePosition position, bool? aktiv){
                // bestehend is null when the dictionary itself is null, so a null aktiv on such a
                // position returns at once.
                bool? bestehend = aufpunktPosition.AktiveQuellePositionen?.TryGetValue(position);
                if(aktiv == bestehend){
                    return;
                }

                if(aktiv == null){
                    // When there is nothing to remove, nothing is recorded.
                    if(aufpunktPosition.AktiveQuellePositionen == null || !aufpunktPosition.AktiveQuellePositionen.Remove(position)){
                        return;
                    }
                    mProject.mAufpunktPosAktiveQuellePos.RemoveReference(position, aufpunktPosition);

                    if(aufpunktPosition.AktiveQuellePositionen.Count == 0){
                        ((InternalAufpunktPosition)aufpunktPosition).AktiveQuellePositionen = null;
                    }
                }else{
                    if(aufpunktPosition.AktiveQuellePositionen == null){
                        ((InternalAufpunktPosition)aufpunktPosition).AktiveQuellePositionen = new Dictionary<IQuellePosition, bool>();
                    }

                    aufpunktPosition.AktiveQuellePositionen[position] = (bool)aktiv;
                    // The manager stores references in a set, so switching an existing flag from
                    // true to false adds no second reference.
                    mProject.mAufpunktPosAktiveQuellePos.AddReference(position, aufpunktPosition);
                }
                mProject.mModificationCollector.Modify<AufpunktPositionChanged>(aufpunktPosition).AktivInaktivChange = true;
            }
        }

        /// <summary>
        /// Fields shared by Bauteil and Unterbauteil. Ausdehnung, Position and Rotation build a new
        /// Vector from the separate components on every read, so a component change shows up in
        /// them at once.
        /// </summary>
        private class InternalBauteilBase : IBauteilBase{
            public double dX{get; set;}
            public double dY{get; set;}
            public double dZ{get; set;}

            public Vector Ausdehnung => new Vector(dX, dY, dZ);

            public double X{get; set;}
            public double Y{get; set;}
            public double Z{get; set;}

            public Vector Position => new Vector(X, Y, Z);

            public double WinkelX{get; set;}
            public double WinkelY{get; set;}
            public double WinkelZ{get; set;}

            public Vector Rotation => new Vector(WinkelX, WinkelY, WinkelZ);

            public Material Material{get; set;}
            public string Name{get; set;}

            public double? Dicke{get; set;}
            public double? Dichte{get; set;}

            public override string ToString(){
                return Name;
            }
        }

        /// <summary>
        /// Requires a parent. ToString joins the parent's name and its own: a Bauteil named A with
        /// a child named B gives "A - B".
        /// </summary>
        private class InternalUnterbauteil : InternalBauteilBase, IUnterbauteil{
            public InternalUnterbauteil(InternalBauteil parent) : base(){
                if(parent == null){
                    throw new ArgumentNullException(nameof(parent));
                }

                Parent = parent;
            }

            public InternalBauteil Parent{get; set;}

            IBauteil IUnterbauteil.Parent => Parent;

            public override string ToString(){
                return Parent.ToString() + " - " + base.ToString();
            }
        }

        /// <summary>
        /// The Unterbauteile list is created in the constructor and its setter is private, so it is
        /// never null; the IBauteil view exposes it only as IEnumerable.
        /// </summary>
        private class InternalBauteil : InternalBauteilBase, IBauteil{
            public InternalBauteil() : base(){
                Unterbauteile = new List<InternalUnterbauteil>();
            }

            public List<InternalUnterbauteil> Unterbauteile{get; private set;}
            IEnumerable<IUnterbauteil> IBauteil.Unterbauteile => Unterbauteile;
        }

        /// <summary>
        /// Records BauteilAddedRemoved, BauteilChanged or BauteileOrderChanged entries.
        /// ProjectModifications.Finish invalidates ViewModelCalculations whenever either of the
        /// first two kinds is present.
        /// </summary>
        private class BauteilModifications : IBauteilModification{
            private readonly Project mProject;

            public BauteilModifications(Project project){
                mProject = project;
            }

            /// <summary>
            /// The material is required because SaveBauteile and the calculations read
            /// Material.Name without a null check. A null name is stored as an empty string.
            /// </summary>
            public IBauteil AddBauteil(string name, Material material, Vector position, Vector ausdehnung, double? dickeM, double? dichte, int insertIndex){
                if(material == null){
                    throw new ArgumentNullException(nameof(material), "Das Material eines Bauteils darf nicht unbekannt sein.");
                }
                var bauteil = new InternalBauteil{
                    Name = name ?? "",
                    X = position.X,
                    Y = position.Y,
                    Z = position.Z,
                    dX = ausdehnung.X,
                    dY = ausdehnung.Y,
                    dZ = ausdehnung.Z,
                    Dicke = dickeM,
                    Dichte = dichte,
                    Material = material,
                };
                // An index past the end appends: with 3 Bauteile, int.MaxValue becomes 3. A
                // negative index is not clamped, so List.Insert throws.
                if(insertIndex > mProject.mBauteile.Count){
                    insertIndex = mProject.mBauteile.Count;
                }
                mProject.mBauteile.Insert(insertIndex, bauteil);
                mProject.mModificationCollector.Add(new BauteilAddedRemoved(bauteil, null, AddRemove.Added));
                if(insertIndex < mProject.mBauteile.Count){
                    mProject.mModificationCollector.Add(new BauteileOrderChanged());
                }
                return bauteil;
            }

            /// <summary>
            /// Reorder's result decides whether a BauteilChanged with UnterbauteileOrderChanged is
            /// recorded, so a move that changes nothing records nothing.
            /// </summary>
            public void ReorderUnterbauteil(IUnterbauteil bauteil, int newIndex){
                var parent = (InternalUnterbauteil)bauteil;
                if(parent.Parent.Unterbauteile.Reorder(parent, newIndex)){
                    mProject.mModificationCollector.Add(new BauteilChanged(parent.Parent){UnterbauteileOrderChanged = true});
                }
            }

            /// <summary>
            /// Same rules as AddBauteil, applied to the parent's Unterbauteile list; the cast
            /// accepts only Bauteile created by this Project.
            /// </summary>
            public IUnterbauteil AddUnterbauteil(IBauteil bauteil, string name, Material material, Vector position, Vector ausdehnung, double? dickeM, double? dichte, int insertIndex){
                if(bauteil == null){
                    throw new ArgumentNullException(nameof(bauteil));
                }
                if(material == null){
                    throw new ArgumentNullException(nameof(material), "Das Material eines Unterbauteils darf nicht unbekannt sein.");
                }
                var parent = (InternalBauteil)bauteil;
                var bauteilChild = new InternalUnterbauteil(parent){
                    Name = name ?? "",
                    X = position.X,
                    Y = position.Y,
                    Z = position.Z,
                    dX = ausdehnung.X,
                    dY = ausdehnung.Y,
                    dZ = ausdehnung.Z,
                    Dicke = dickeM,
                    Dichte = dichte,
                    Material = material,
                };
                if(insertIndex > parent.Unterbauteile.Count){
                    insertIndex = parent.Unterbauteile.Count;
                }
                parent.Unterbauteile.Insert(insertIndex, bauteilChild);
                mProject.mModificationCollector.Add(new BauteilAddedRemoved(bauteil, bauteilChild, AddRemove.Added));
                if(insertIndex < parent.Unterbauteile.Count){
                    mProject.mModificationCollector.Add(new BauteilChanged(parent){UnterbauteileOrderChanged = true});
                }

                return bauteilChild;
            }

            /// <summary>
            /// Records the removal with a null child. The removed Bauteil keeps its Unterbauteile,
            /// and no separate entry is recorded for them.
            /// </summary>
            public void RemoveBauteil(IBauteil bauteil){
                if(bauteil == null){
                    throw new ArgumentNullException(nameof(bauteil));
                }
                if(!mProject.mBauteile.Remove((InternalBauteil)bauteil)){
                    throw new Exception($"Das Bauteil '{bauteil.Name}' konnte nicht entfernt werden, da es nicht gefunden wurde.");
                }

                mProject.mModificationCollector.Add(new BauteilAddedRemoved(bauteil, null, AddRemove.Removed));
            }

            public void RemoveUnterbauteil(IBauteil bauteil, IUnterbauteil unterbauteil){
                if(bauteil == null){
                    throw new ArgumentNullException(nameof(bauteil));
                }
                if(unterbauteil == null){
                    throw new ArgumentNullException(nameof(unterbauteil));
                }
                if(!((InternalBauteil)bauteil).Unterbauteile.Remove((InternalUnterbauteil)unterbauteil)){
                    throw new Exception($"Das Unterbauteil '{unterbauteil.Name}' von Bauteil '{bauteil.Name}' konnte nicht entfernt werden, da es nicht gefunden wurde.");
                }

                mProject.mModificationCollector.Add(new BauteilAddedRemoved(bauteil, unterbauteil, AddRemove.Removed));
            }

            /// <summary>
            /// Accepts Bauteile and Unterbauteile alike through the shared base class; only the
            /// BauteilChanged flag tells listeners what changed.
            /// </summary>
            public void SetAusdehnung(IBauteilBase bauteil, Vector ausdehnung){
                if(bauteil == null){
                    throw new ArgumentNullException(nameof(bauteil));
                }

                var internalBauteilBase = (InternalBauteilBase)bauteil;
                internalBauteilBase.dX = ausdehnung.X;
                internalBauteilBase.dY = ausdehnung.Y;
                internalBauteilBase.dZ = ausdehnung.Z;
                mProject.mModificationCollector.Add(new BauteilChanged(bauteil){AusdehnungChanged = true});
            }

            /// <summary>
            /// Dichte is reset to null together with the material, so a density set for the
            /// previous material is not carried over to the new one.
            /// </summary>
            public void SetMaterial(IBauteilBase bauteil, Material material){
                if(bauteil == null){
                    throw new ArgumentNullException(nameof(bauteil));
                }
                if(material == null){
                    throw new ArgumentNullException(nameof(material));
                }

                var internalBauteilBase = (InternalBauteilBase)bauteil;
                internalBauteilBase.Material = material;
                internalBauteilBase.Dichte = null;
                mProject.mModificationCollector.Add(new BauteilChanged(bauteil){MaterialChanged = true});
            }

            public void SetName(IBauteilBase bauteil, string name){
                if(bauteil == null){
                    throw new ArgumentNullException(nameof(bauteil));
                }

                ((InternalBauteilBase)bauteil).Name = name ?? "";
                mProject.mModificationCollector.Add(new BauteilChanged(bauteil){NameChanged = true});
            }

            public void SetPosition(IBauteilBase bauteil, Vector position){
                if(bauteil == null){
                    throw new ArgumentNullException(nameof(bauteil));
                }

                var internalBauteilBase = (InternalBauteilBase)bauteil;
                internalBauteilBase.X = position.X;
                internalBauteilBase.Y = position.Y;
                internalBauteilBase.Z = position.Z;
                mProject.mModificationCollector.Add(new BauteilChanged(bauteil){PositionChanged = true});
            }

            /// <summary>
            /// Records BauteileOrderChanged only when Reorder reports that the list actually
            /// changed.
            /// </summary>
            public void ReorderBauteil(IBauteil bauteil, int newIndex){
                var parent = (InternalBauteil)bauteil;
                if(mProject.mBauteile.Reorder(parent, newIndex)){
                    mProject.mModificationCollector.Add(new BauteileOrderChanged());
                }
            }

            public void SetDicke(IBauteilBase bauteil, double? dickeM){
                if(bauteil == null){
                    throw new ArgumentNullException(nameof(bauteil));
                }

                ((InternalBauteilBase)bauteil).Dicke = dickeM;
                mProject.mModificationCollector.Add(new BauteilChanged(bauteil){DickeOrDichteChanged = true});
            }

            public void SetDichte(IBauteilBase bauteil, double? dichte){
                if(bauteil == null){
                    throw new ArgumentNullException(nameof(bauteil));
                }

                ((InternalBauteilBase)bauteil).Dichte = dichte;
                mProject.mModificationCollector.Add(new BauteilChanged(bauteil){DickeOrDichteChanged = true});
            }
        }

        /// <summary>
        /// Keeps child selections consistent with their parent selection: deselecting a parent
        /// clears its children's selection, and selecting a single parent moves the child selection
        /// onto that parent.
        /// </summary>
        private class SelectionDependencies : ISelectionDependencies{
            public void OnItemDeselected(Type type, object item, SelectionManager selectionManager){
                if(type == typeof(IAufpunkt)){
                    selectionManager.ClearSelection(this, typeof(IAufpunktPosition));
                }
                if(type == typeof(IBauteil)){
                    selectionManager.ClearSelection(this, typeof(IUnterbauteil));
                }
            }

            /// <summary>
            /// When exactly one Aufpunkt or Quelle is selected, the child selection stays only if
            /// it is non-empty and every selected child belongs to the new parent. Otherwise the
            /// first child is selected, or null when the parent has no children. Selecting two
            /// Aufpunkte leaves the child selection untouched.
            /// </summary>
            public void OnSelectionChanged(Type type, IReadOnlyCollection<object> items, SelectionManager selectionManager){
                if(type == typeof(IAufpunkt) && items.Count == 1){
                    IAufpunkt newAufpunkt = (IAufpunkt)items.Single();
                    IEnumerable<object> selectedChildren = selectionManager.GetSelectedItems(typeof(IAufpunktPosition));

                    if(!selectedChildren.Any() || !selectedChildren.All(child => ((IAufpunktPosition)child).Aufpunkt == newAufpunkt)){
                        selectionManager.SetSingleSelection(this, typeof(IAufpunktPosition), newAufpunkt.Positionen?.FirstOrDefault());
                    }
                }
                if(type == typeof(IQuelle) && items.Count == 1){
                    IQuelle newQuelle = (IQuelle)items.Single();
                    IEnumerable<object> selectedChildren = selectionManager.GetSelectedItems(typeof(IQuellePosition));

                    if(!selectedChildren.Any() || !selectedChildren.All(child => ((IQuellePosition)child).Quelle == newQuelle)){
                        selectionManager.SetSingleSelection(this, typeof(IQuellePosition), newQuelle.Positionen?.FirstOrDefault());
                    }
                }
            }
        }

        /// <summary>
        /// The single entry point for all model changes; each sub-interface writes into the same
        /// collector, so one Finish call closes changes made through any of them.
        /// </summary>
        internal class ProjectModifications{
            private readonly Project mProject;

            public ProjectModifications(Project project){
                mProject = project;
                Bauteile = new BauteilModifications(project);
                Aufpunkte = new AufpunktModifications(project);
                Quellen = new QuelleModifications(project);
                Verteilungen = new VerteilungModifications(project);
                Sichtbereiche = new SichtbereichModifications(project);
                Positionen = new PositionModifications(project);
            }

            public IBauteilModification Bauteile{get; private set;}
            public IAufpunktModification Aufpunkte{get; private set;}
            public IQuelleModification Quellen{get; private set;}
            public IVerteilungModification Verteilungen{get; private set;}
            public ISichtbereichModification Sichtbereiche{get; private set;}
            public IPositionModification Positionen{get; private set;}

            /// <summary>
            /// Records a change only when the value really differs. AdaptiveFn decides at call time
            /// whether PunktBerechnungen uses the adaptive intersector.
            /// </summary>
            public void SetAdaptiv(bool fnAdaptive){
                if(mProject.AdaptiveFn == fnAdaptive){
                    return;
                }

                mProject.AdaptiveFn = fnAdaptive;
                mProject.mModificationCollector.Add(new AdaptiveModeChanged(fnAdaptive));
            }

            /// <summary>
            /// Ends a modification batch. Outside initial loading, an empty batch returns at once.
            /// A non-empty batch may mark Verteilungen dirty and invalidate the view calculations,
            /// then notify the scheduler about status changes, and finally close the batch in the
            /// collector.
            /// </summary>
            public void Finish(bool initialLoading = false){
                if(!initialLoading && mProject.mModificationCollector.ModificationsCount == 0){
                    return;
                }

                IModificationSequence sequence = mProject.mModificationCollector.GetSequence();

                if(!initialLoading){
                    // Calculation-relevant changes turn every Valid Verteilung Dirty, because its
                    // stored data was computed from the model before the change.
                    if(sequence.CalculationRelevantChanges){
                        mProject.Modify.Verteilungen.MarkiereAlleVerteilungenDirty();
                    }
                    //einmalig pro Veränderung
                    if(sequence.HasType<BauteilAddedRemoved>() || sequence.HasType<BauteilChanged>()){
                        // Invalidated once per batch, however many Bauteil changes the batch
                        // holds.
                        mProject.ViewModelCalculations.Invalidate();
                    }
                }

                //sollte nach den Vertielungs-Dirty-Meldungen passieren,
                //denn diese Task wird nicht immer invalid sein. Gibt aber welche, die auf diese Meldung angewiesen sind
                if(mProject.VerteilungsBerechnungScheduler != null){
                    // Only status changes wake the scheduler. This includes the Dirty marking done
                    // above, as far as the sequence contains those entries.
                    if(sequence.GetType<VerteilungChanged>().Any(c => c.StatusChange)){
                        mProject.VerteilungsBerechnungScheduler.CheckForPendingCalculations();
                    }
                }
                // Closing the collector's batch comes last, after all reactions to the sequence
                // have run.
                mProject.mModificationCollector.Finish();
            }
        }

        /// <summary>
        /// mPosition is replaced as a whole by SetKoordinaten, and X, Y and Z read from it.
        /// </summary>
        private class InternalPosition : IPosition{
            public Vector mPosition;

            public string Name{get; set;}
            public double X => mPosition.X;
            public double Y => mPosition.Y;
            public double Z => mPosition.Z;

            public IAbschirmung Abschirmung{get; set;}

            public override string ToString(){
                return Name;
            }
        }

        /// <summary>
        /// Position changes are also propagated to dependents found through the reference managers,
        /// so that the Quelle and Aufpunkt positions placed there are flagged too.
        /// </summary>
        private class PositionModifications : IPositionModification{
            private readonly Project mProject;

            public PositionModifications(Project project){
                mProject = project;
            }

            /// <summary>
            /// Unlike most add methods, a null name throws here instead of becoming an empty
            /// string.
            /// </summary>
            public IPosition AddPosition(string name, double x, double y, double z){
                if(name == null){
                    throw new ArgumentNullException(nameof(name));
                }

                var position = new InternalPosition{Name = name, mPosition = new Vector(x, y, z)};
                mProject.mPositionen.Add(position);
                mProject.mModificationCollector.Modify<PositionChanged>(position).Added = true;
                return position;
            }

            /// <summary>
            /// Refuses while any Quelle position or Aufpunkt position still uses the Position; it
            /// finds them by comparing references across all lists, so callers must remove those
            /// uses first.
            /// </summary>
            public void RemovePosition(IPosition position){
                if(position == null){
                    throw new ArgumentNullException(nameof(position));
                }
                foreach(InternalQuelle quelle in mProject.mQuellen){
                    foreach(IQuellePosition qpos in quelle.Positionen){
                        if(qpos.Position == position){
                            throw new Exception($"Die Position '{position.Name}' kann nicht entfernt werden, da sie von Quelle '{quelle.Name}' verwendet wird.");
                        }
                    }
                }
                foreach(InternalAufpunkt aufpunkt in mProject.mAufpunkte){
                    foreach(IAufpunktPosition apos in aufpunkt.Positionen){
                        if(apos.Position == position){
                            throw new Exception($"Die Position '{position.Name}' kann nicht entfernt werden, da sie von Aufpunkt '{aufpunkt.Name}' verwendet wird.");
                        }
                    }
                }
                if(!mProject.mPositionen.Remove((InternalPosition)position)){
                    throw new Exception($"Die Position '{position.Name}' konnte nicht entfernt werden, da sie nicht gefunden wurde.");
                }
                mProject.mModificationCollector.Modify<PositionChanged>(position).Removed = true;
            }

            /// <summary>
            /// A null material clears the shielding. Only the dependent Quelle positions are
            /// flagged, found through mQuellePosReferences; Aufpunkt positions at this Position get
            /// no flag.
            /// </summary>
            public void SetAbschirmung(IPosition position, Material material, double dickeM){
                if(material == null){
                    ((InternalPosition)position).Abschirmung = null;
                }else{
                    ((InternalPosition)position).Abschirmung = new Abschirmung(material, dickeM);
                }
                mProject.mModificationCollector.Modify<PositionChanged>(position).AbschirmungChanged = true;
                foreach(IQuellePosition qpos in mProject.GetQuellePositionen(position)){
                    mProject.mModificationCollector.Modify<QuellePositionChanged>(qpos).UnspecificChange = true;
                }
            }

            /// <summary>
            /// Flags both the Quelle positions and the Aufpunkt positions placed at this Position,
            /// because both kinds compute distances from these coordinates.
            /// </summary>
            public void SetKoordinaten(IPosition position, double x, double y, double z){
                ((InternalPosition)position).mPosition = new Vector(x, y, z);
                mProject.mModificationCollector.Modify<PositionChanged>(position).KoordinatenChanged = true;
                foreach(IQuellePosition qpos in mProject.GetQuellePositionen(position)){
                    mProject.mModificationCollector.Modify<QuellePositionChanged>(qpos).UnspecificChange = true;
                }
                foreach(IAufpunktPosition apos in mProject.GetAufpunktPositionen(position)){
                    mProject.mModificationCollector.Modify<AufpunktPositionChanged>(apos).UnspecificChange = true;
                }
            }

            /// <summary>
            /// A null name is stored as it is here, unlike AddPosition, which rejects it.
            /// </summary>
            public void SetName(IPosition position, string name){
                if(position == null){
                    throw new ArgumentNullException(nameof(position));
                }

                ((InternalPosition)position).Name = name;
                mProject.mModificationCollector.Modify<PositionChanged>(position).NameChanged = true;
            }
        }

        public IEnumerable<IPosition> Positionen => mPositionen;

        private readonly List<InternalPosition> mPositionen = new List<InternalPosition>();

        public IEnumerable<IAufpunktPosition> GetAufpunktPositionen(IPosition position){
            return mAufpunktPosReferences.GetReferencing(position);
        }

        public IEnumerable<IQuellePosition> GetQuellePositionen(IPosition position){
            return mQuellePosReferences.GetReferencing(position);
        }

        /// <summary>
        /// Filled by AufpunktModifications and QuelleModifications whenever a position link is
        /// added, moved or removed; PositionModifications reads these managers to flag dependents.
        /// </summary>
        private readonly ReferenceManager<IPosition, IAufpunktPosition> mAufpunktPosReferences = new ReferenceManager<IPosition, IAufpunktPosition>();
        private readonly ReferenceManager<IPosition, IQuellePosition> mQuellePosReferences = new ReferenceManager<IPosition, IQuellePosition>();

        /// <summary>
        /// Combines Quelle values with shielding factors that it derives from the project's
        /// Bauteile along lines between points. Both intersectors are built once over the live
        /// Bauteile list. Results are cached per instance, keyed by nuclide, both endpoints and the
        /// mode.
        /// </summary>
        public class PunktBerechnungen : IPunktBerechnungen{
            private readonly Project mProject;
            private readonly IBauteilLineIntersector mIntersector;
            private readonly IOptimizedBauteilIntersector mOptimizedIntersector;

            public PunktBerechnungen(Project project){
                mProject = project;
                mIntersector = new BauteilLineIntersector(new BauteilFinder(project.mBauteile), new BauteilPolygonProvider());
                mOptimizedIntersector = new OptimizedBauteilIntersector(project.mBauteile, new BauteilPolygonProvider());
            }

            /// <summary>
            /// Shared by parallel GetDLmax iterations, so every access takes the lock. Entries are
            /// added and never removed within an instance.
            /// </summary>
            private readonly Dictionary<BauteilIntersectionKey, BauteilIntersectionResult> mCache = new Dictionary<BauteilIntersectionKey, BauteilIntersectionResult>();

            /// <summary>
            /// Divides the Quelle position's rate by the shielding factor and by the squared
            /// distance. Example: a rate of 100, fn 5 and a target offset of (3, 4, 0) give 100 / 5
            /// / 25 = 0.8. fnGesamt reports the factor used.
            /// </summary>
            public double GetDLkorr(IQuellePosition quellePosition, Vector target, bool zeitKorrektur, out double? fnGesamt, out int bauteileGetroffen){
                var quellDosisRate = quellePosition.GetDL_h_pro_Tag(zeitKorrektur ? 8 : (double?)null);

                //selber Ort?
                var quelle = ToVector(quellePosition.Position);
                // Equal coordinates return 0 with a factor of 1 instead of dividing by a squared
                // distance of zero.
                if(quelle.Equals(target)){
                    bauteileGetroffen = 0;
                    fnGesamt = 1;
                    return 0;
                }

                double fn = GetBauteileFnAuto(quellePosition, target, out bauteileGetroffen);
                fnGesamt = fn;

                //Zweite Erhoehung (Etwas vereinfacht)
                double zE = quellDosisRate / fn / ((target - quelle).GetSquaredLength());
                return zE;
            }

            private static Vector ToVector(IPosition position){
                return new Vector(position.X, position.Y, position.Z);
            }

            /// <summary>
            /// Collects one candidate per active Quelle position in parallel and then picks
            /// greedily, largest first. Each Quelle may contribute at most AnzahlProTag candidates,
            /// and each Position object at most one. Example: Quelle A (count 1) gives 5 at P1 and
            /// 3 at P2, and Quelle B (count 1) gives 4 at P1. The sorted list is 5, 4, 3: A at P1
            /// is taken, B at P1 is refused because P1 is occupied, and A at P2 is refused because
            /// A has no count left, so the result is 5.
            /// </summary>
            public double GetDLmax(Vector target, IAbschirmung eigenAbschirmung, Dictionary<IQuellePosition, bool> aktiveQuellen, out Dictionary<IQuellePosition, double> ergebnisDetails){
                HashSet<IPosition> belegtePositionen = new HashSet<IPosition>(new PositionEqualityComparer());
                ergebnisDetails = new Dictionary<IQuellePosition, double>();
                // Indexed like the quellen list below, since both come from the same Quellen
                // enumeration. A Quelle whose count is not set stays at 0 and never contributes.
                int[] verbleibendeAnzahlProTag = new int[mProject.Quellen.Count()];


                List<DlMaxCandidate> candidates = new List<DlMaxCandidate>();
                List<IQuelle> quellen = mProject.Quellen.ToList();

                // Each iteration writes only its own index of verbleibendeAnzahlProTag, so that
                // array needs no lock.
                Parallel.For(0, quellen.Count, quelleIndex=>{
                    IQuelle q = quellen[quelleIndex];
                    // A Quelle with AnzahlProTag 0 produces no candidates at all.
                    if(q.AnzahlProTag == 0){
                        return;
                    }
                    verbleibendeAnzahlProTag[quelleIndex] = q.AnzahlProTag;
                    double abschirungFn = 1;
                    if(eigenAbschirmung != null){ //wo ist die Abschirmung des Aufpunkts?
                        // Computed once per Quelle because the factor depends on the Quelle's
                        // nuclide and the Aufpunkt's own shielding, not on the Quelle position.
                        abschirungFn = AbschirmungUiHelper.GetAbschirmungFn(eigenAbschirmung, q.Nuklid);
                    }
                    foreach(IQuellePosition qpos in q.Positionen){
                        bool? aktiv = aktiveQuellen.TryGetValue(qpos);
                        //Wenn dediziert auf inaktiv gestellt
                        if(aktiv == false){
                            // A Quelle position flagged false for this Aufpunkt contributes
                            // nothing.
                            continue;
                        }

                        //Gleiche Position ignorieren
                        if(qpos.Position.X == target.X && qpos.Position.Y == target.Y && qpos.Position.Z == target.Z){
                            // Positions whose coordinates equal the target are skipped, which also
                            // avoids dividing by a zero distance below.
                            continue;
                        }

                        double f;
                        int bauteileGetroffen;
                        // The total factor multiplies the Aufpunkt's own shielding with the
                        // Bauteile factor along the line, so each of them can only grow the
                        // divisor below.
                        f = abschirungFn * GetBauteileFnAuto(qpos, target, out bauteileGetroffen);

                        //Bauteil- und Aufpunktabschirmungen (ohne Boden)
                        //wenn alles auf null ist und die Quellposition weit weg ist, spare ich mir diesen Wert, damit es schneller geht
                        if(aktiv == null && bauteileGetroffen == 0 && eigenAbschirmung == null && qpos.AnzahlAbschirmungen() == 0){
                            // An unflagged position whose line hits no Bauteil, with no own
                            // shielding and no shielding at the Quelle position, is skipped. Only
                            // an explicit true flag keeps such a position in the result.
                            continue;
                        }

                        //an dieser Stelle gehen wir von genau einer durchquerten Abschirmung aus, wir vernachlässigen den Boden
                        double kennDLx = qpos.GetKennDLx();

                        // Example: kennDLx 200, f 2 and a squared distance of 25 give a candidate
                        // of 200 / 2 / 25 = 4.
                        double quadrLen = (target - ToVector(qpos.Position)).GetSquaredLength();
                        // List.Add is not thread-safe, so the parallel iterations add under this
                        // lock.
                        lock(candidates){
                            candidates.Add(new DlMaxCandidate{DLx = kennDLx / f / quadrLen, QuelleIndex = quelleIndex, QuellePos = qpos});
                        }
                    }
                });
                //absteigend sortieren
                candidates.Sort((c1, c2) => -c1.DLx.CompareTo(c2.DLx));
                double ergebnis = 0;
                // After the descending sort, the order in which the threads added candidates no
                // longer decides the outcome, except among equal values.
                foreach(DlMaxCandidate candidate in candidates){
                    // belegtePositionen.Add is tried only while the Quelle has count left, so a
                    // Quelle at its limit does not block a Position for other Quellen. Positions
                    // are compared by reference, so two Position objects with the same coordinates
                    // can both be taken.
                    if(verbleibendeAnzahlProTag[candidate.QuelleIndex] > 0 && belegtePositionen.Add(candidate.QuellePos.Position)){
                        verbleibendeAnzahlProTag[candidate.QuelleIndex]--;
                        ergebnis += candidate.DLx;
                        ergebnisDetails.Add(candidate.QuellePos, candidate.DLx);
                    }
                }

                return ergebnis;
            }

            /// <summary>
            /// The mode is read from AdaptiveFn at call time. Only whether startFn is null reaches
            /// GetBauteileFn, where it becomes the key's Adaptiv flag.
            /// </summary>
            public double GetBauteileFnAuto(IQuellePosition quelle, Vector p, out int bauteileGetroffen){
                return GetBauteileFn(quelle, p, mProject.AdaptiveFn ? 1 : (double?)null, out bauteileGetroffen);
            }

            /// <summary>
            /// Returns the product of the per-Bauteil factors along the line from the Quelle
            /// position to p, and the number of Bauteile the line hits. Cache lookup and cache
            /// write are separate locked steps, so two threads computing the same key at the same
            /// moment both compute it, and the later write stays.
            /// </summary>
            private double GetBauteileFn(IQuellePosition quelle, Vector p, double? startFn, out int bauteileGetroffen){
                var key = new BauteilIntersectionKey(quelle, p, startFn != null);

                Vector quelleVector = key.Quelle;
                Vector target = key.Target;
                // A zero-length line hits nothing, returns a factor of 1 and is not cached.
                if(quelleVector.Equals(target)){
                    bauteileGetroffen = 0;
                    return 1;
                }

                lock(mCache){
                    if(mCache.TryGetValue(key, out var result)){
                        bauteileGetroffen = result.BauteileGetroffen;
                        return result.Fn;
                    }
                }

                double fn = 1;
                // Adaptive mode carries one running RPSF value through the hits. For each hit it
                // looks up the thickness at which the curve already has that value, reads the
                // curve at that thickness plus the Bauteil's own, and multiplies fn by the ratio.
                // Example: starting at 1, a first hit reads 0.5, giving a factor of 2 and a new
                // value of 0.5; a second hit reads 0.2, giving a factor of 2.5, so fn = 5 = 1 /
                // 0.2.
                if(key.Adaptiv && mOptimizedIntersector != null){
                    //Abschirmung an der Quelle nicht bekannt
                    var hits = new List<BauteilHit>(32);
                    mOptimizedIntersector.IntersectBauteileInLine(hits, key.Quelle, key.Target);

                    //Mit aufsteigender Dicke sortieren, weil dies der Logik der Verteilung entspricht
                    hits.Sort(BauteilHitComparer.INSTANCE);

                    double rpsfAtThickness = 1;
                    foreach(BauteilHit hit in hits){
                        IRPSFResolver fkt = hit.Bauteil.GetNuklidRPSFs(quelle.Quelle.Nuklid.Name);
                        // When no thickness matches the running value, this hit contributes a
                        // factor of 1 but is still counted.
                        double? dickeMitte = fkt.TryGetDicke(rpsfAtThickness);
                        double deltaRpsfFn = 1;
                        if(dickeMitte != null){
                            double multiplicator = fkt.GetRPSF(hit.Bauteil.GetDicke() * 100 + dickeMitte.Value); //Abschirmung als Multiplikator
                            // The clamp keeps each factor at least 1, so a Bauteil never lowers
                            // fn. For example, with a running value of 0.5 and a reading of 0.6,
                            // the multiplicator becomes 0.5 and the factor 1.
                            if(multiplicator >= rpsfAtThickness){
                                multiplicator = rpsfAtThickness;
                            }
                            deltaRpsfFn = rpsfAtThickness / multiplicator;
                            rpsfAtThickness = multiplicator;
                        }
                        fn *= deltaRpsfFn;
                    }
                    // Counts every hit, including those whose thickness lookup failed.
                    bauteileGetroffen = hits.Count;
                }else if(mIntersector != null){
                    //im Prinzip ist es ähnlich als mit dem adaptiven Modus, nur dass hier das Nuklid als Parameter fix reingesteckt ist und nicht in jede Richtung probiert wird
                    ICollection<BauteilHit> hits = mIntersector.Intersect(key.Quelle, key.Target);
                    // Non-adaptive mode treats each Bauteil on its own, with its full thickness
                    // times 100 as the curve input. Example: hits with readings of 0.5 and 0.4
                    // give fn = 2 × 2.5 = 5.
                    foreach(BauteilHit hit in hits){
                        double dicke = hit.Bauteil.GetDicke();
                        double bauteilDosisRateAnteil = hit.Bauteil.GetNuklidRPSFs(key.Nuklid).GetRPSF(dicke * 100); //dieses gibt eigentlich einen Abschirmungs-Faktor
                        fn *= 1 / bauteilDosisRateAnteil;
                    }
                    bauteileGetroffen = hits.Count;
                }else{
                    // With neither intersector available, fn stays 1 and nothing is counted as
                    // hit.
                    bauteileGetroffen = 0;
                }

                if(mCache != null){
                    lock(mCache){
                        // The result is stored under the full key, so later calls with the same
                        // nuclide, endpoints and mode return it without intersecting again.
                        mCache[key] = new BauteilIntersectionResult{Fn = fn, BauteileGetroffen = bauteileGetroffen};
                    }
                }

                return fn;
            }

            /// <summary>
            /// Keys use coordinates, not Position objects, so two positions at equal coordinates
            /// with the same nuclide and mode share one cache entry.
            /// </summary>
            private struct BauteilIntersectionKey : IEquatable<BauteilIntersectionKey>{
                public readonly string Nuklid;
                public readonly Vector Quelle;
                public readonly Vector Target;
                public readonly bool Adaptiv;

                public BauteilIntersectionKey(IQuellePosition quellePosition, Vector target, bool adaptiv){
                    Nuklid = quellePosition.Quelle.Nuklid.Name;
                    Quelle = ToVector(quellePosition.Position);
                    Target = target;
                    Adaptiv = adaptiv;
                }

                public override bool Equals(object obj){
                    return Equals((BauteilIntersectionKey)obj);
                }

                public bool Equals(BauteilIntersectionKey other){
                    return Equals(Nuklid, other.Nuklid) &&
                           Quelle.Equals(other.Quelle) &&
                           Target.Equals(other.Target) &&
                           Adaptiv == other.Adaptiv;
                }

                public override int GetHashCode(){
                    return (Nuklid?.GetHashCode() ?? 9) + Quelle.GetHashCode() * 27 + Target.GetHashCode() * 7 + Adaptiv.GetHashCode();
                }
            }

            /// <summary>
            /// Compares Positions by reference, ignoring any Equals override, so belegtePositionen
            /// counts each Position object once.
            /// </summary>
            private class PositionEqualityComparer : IEqualityComparer<IPosition>{
                public bool Equals(IPosition x, IPosition y){
                    return x == y;
                }

                public int GetHashCode(IPosition obj){
                    return RuntimeHelpers.GetHashCode(obj);
                }
            }

            /// <summary>
            /// Cached pair of factor and hit count, stored together so that a cache hit can fill
            /// both the return value and the out parameter.
            /// </summary>
            private struct BauteilIntersectionResult{
                public double Fn;
                public int BauteileGetroffen;
            }

            /// <summary>
            /// One possible contribution: which Quelle position gives it, the Quelle's index in
            /// verbleibendeAnzahlProTag, and its value.
            /// </summary>
            private struct DlMaxCandidate{
                public IQuellePosition QuellePos;
                public int QuelleIndex;
                public double DLx;
            }
        }

        public interface IPunktBerechnungen{
            double GetDLkorr(IQuellePosition quellePosition, Vector target, bool zeitKorrektur, out double? fnGesamt, out int bauteileGetroffen);
            double GetBauteileFnAuto(IQuellePosition quelle, Vector p, out int bauteileGetroffen);
        }

        /// <summary>
        /// mPositionen is public so QuelleModifications can add and remove Quelle positions; other
        /// code sees it only through Positionen.
        /// </summary>
        private class InternalQuelle : IQuelle{
            public string Name{get; set;}
            public Nuklid Nuklid{get; set;}
            public double Aktivitaet{get; set;}
            public double RedFaktor{get; set;}
            public IAbschirmung Abschirmung{get; set;}
            public int AnzahlProTag{get; set;}
            public IEnumerable<IQuellePosition> Positionen => mPositionen;

            public List<InternalQuellePosition> mPositionen = new List<InternalQuellePosition>();

            public override string ToString(){
                return Name;
            }
        }

        /// <summary>
        /// Quelle is fixed at construction, while Position can be moved later by SetPosition.
        /// </summary>
        private class InternalQuellePosition : IQuellePosition{
            public InternalQuellePosition(IQuelle parent, IPosition position){
                Quelle = parent;
                Position = position;
            }

            public string Name{get; set;}
            public IQuelle Quelle{get; private set;}
            public IPosition Position{get; set;}
            public double AufenthaltszeitMin{get; set;}
            public double VersatzzeitMin{get; set;}
            public IAbschirmung Abschirmung{get; set;}

            public override string ToString(){
                return Name;
            }
        }

        /// <summary>
        /// Each method changes the private Quelle objects and records QuelleChanged or
        /// QuellePositionChanged flags. Position links are mirrored in mQuellePosReferences, and
        /// removals also clear the Aufpunkt flags that point at removed Quelle positions.
        /// </summary>
        private class QuelleModifications : IQuelleModification{
            private readonly Project mProject;

            public QuelleModifications(Project project){
                mProject = project;
            }

            /// <summary>
            /// A nuclide is required because the calculations read the nuclide's Name. A null name
            /// is stored as an empty string.
            /// </summary>
            public IQuelle AddQuelle(string name, Nuklid nuklid, double aktivitaet, int anzahlProTag, double redFaktor){
                if(nuklid == null){
                    throw new ArgumentNullException(nameof(nuklid));
                }

                var quelle = new InternalQuelle{
                    Name = name ?? "",
                    Aktivitaet = aktivitaet,
                    Nuklid = nuklid,
                    AnzahlProTag = anzahlProTag,
                    RedFaktor = redFaktor,
                };
                mProject.mQuellen.Add(quelle);
                mProject.mModificationCollector.Modify<QuelleChanged>(quelle).Added = true;
                return quelle;
            }

            /// <summary>
            /// A null material clears the Quelle's shielding; otherwise a new Abschirmung replaces
            /// the old one.
            /// </summary>
            public void SetAbschirmung(IQuelle quelle, Material material, double dickeM){
                if(material == null){
                    ((InternalQuelle)quelle).Abschirmung = null;
                }else{
                    ((InternalQuelle)quelle).Abschirmung = new Abschirmung(material, dickeM);
                }
                mProject.mModificationCollector.Modify<QuelleChanged>(quelle).UnspecificChange = true;
            }

            /// <summary>
            /// Takes the Quelle out of the list first and then clears the references of each of its
            /// positions, including their entries in Aufpunkt flag dictionaries, before recording
            /// the removal.
            /// </summary>
            public void RemoveQuelle(IQuelle quelle){
                if(quelle == null){
                    throw new ArgumentNullException(nameof(quelle));
                }

                if(!mProject.mQuellen.Remove((InternalQuelle)quelle)){
                    throw new Exception($"Die Quelle '{quelle.Name}' konnte nicht entfernt werden, da sie nicht gefunden wurde.");
                }

                foreach(IQuellePosition qpos in quelle.Positionen){
                    RemoveQuellePositionReferences(qpos);
                }

                mProject.mModificationCollector.Modify<QuelleChanged>(quelle).Removed = true;
            }

            /// <summary>
            /// Iterates over a copy, because removing from mAufpunktPosAktiveQuellePos changes the
            /// live set that GetAufpunktPositionenMitInaktiverQuellenPosition returns. Unlike
            /// SetQuellePositionAktiv, a dictionary emptied here stays non-null.
            /// </summary>
            private void RemoveQuellePositionReferences(IQuellePosition quellePos){
                mProject.mQuellePosReferences.RemoveReference(quellePos.Position, quellePos);

                //entferne diese Quellenposition aus den Aufpunktpositionen in denen sie inaktiv ist
                foreach(IAufpunktPosition apos in mProject.GetAufpunktPositionenMitInaktiverQuellenPosition(quellePos).ToArray()){
                    // Every Aufpunkt position listed by the manager must hold the entry; a missing
                    // one means the dictionary and the manager are out of step, and the method
                    // throws.
                    if(!apos.AktiveQuellePositionen.Remove(quellePos)){
                        throw new Exception("Inkonsistente Daten. Aufpunkt-Positionen listet Quelle-Position nicht als inaktiv!");
                    }
                    mProject.mAufpunktPosAktiveQuellePos.RemoveReference(quellePos, apos);
                }
            }

            public void SetName(IQuelle quelle, string name){
                if(quelle == null){
                    throw new ArgumentNullException(nameof(quelle));
                }

                ((InternalQuelle)quelle).Name = name;
                mProject.mModificationCollector.Modify<QuelleChanged>(quelle).NameChanged = true;
            }

            public void SetAktivitaet(IQuelle quelle, double aktivitaet){
                if(quelle == null){
                    throw new ArgumentNullException(nameof(quelle));
                }
                ((InternalQuelle)quelle).Aktivitaet = aktivitaet;
                mProject.mModificationCollector.Modify<QuelleChanged>(quelle).UnspecificChange = true;
            }

            public void SetNuklid(IQuelle quelle, Nuklid nuklid){
                if(quelle == null){
                    throw new ArgumentNullException(nameof(quelle));
                }
                if(nuklid == null){
                    throw new ArgumentNullException(nameof(nuklid));
                }
                ((InternalQuelle)quelle).Nuklid = nuklid;
                mProject.mModificationCollector.Modify<QuelleChanged>(quelle).UnspecificChange = true;
            }

            /// <summary>
            /// Registers the new Quelle position under its Position, so Position changes can find
            /// it later, and flags both the parent Quelle and the child.
            /// </summary>
            public IQuellePosition AddPosition(IQuelle quelle, IPosition position){
                if(quelle == null){
                    throw new ArgumentNullException(nameof(quelle));
                }
                if(position == null){
                    throw new ArgumentNullException(nameof(position));
                }

                var internalQuellePosition = new InternalQuellePosition(quelle, position);
                ((InternalQuelle)quelle).mPositionen.Add(internalQuellePosition);

                mProject.mQuellePosReferences.AddReference(position, internalQuellePosition);
                mProject.mModificationCollector.Modify<QuelleChanged>(quelle).PositionsChange = true;
                mProject.mModificationCollector.Modify<QuellePositionChanged>(internalQuellePosition).Added = true;
                return internalQuellePosition;
            }

            /// <summary>
            /// ChangeReference runs before the assignment for the same reason as in
            /// AufpunktModifications.SetPosition: it needs the old Position to move the reference.
            /// </summary>
            public void SetPosition(IQuellePosition quellePosition, IPosition position){
                if(quellePosition == null){
                    throw new ArgumentNullException(nameof(quellePosition));
                }
                if(position == null){
                    throw new ArgumentNullException(nameof(position));
                }

                mProject.mQuellePosReferences.ChangeReference(quellePosition, quellePosition.Position, position);

                ((InternalQuellePosition)quellePosition).Position = position;
                mProject.mModificationCollector.Modify<QuelleChanged>(quellePosition.Quelle).PositionsChange = true;
                mProject.mModificationCollector.Modify<QuellePositionChanged>(quellePosition).UnspecificChange = true;
            }

            /// <summary>
            /// Parameter order is offset first, stay time second, and the stay time is stored as
            /// AufenthaltszeitMin; LoadQuellen passes the stored values in that order.
            /// </summary>
            public void SetPositionsZeiten(IQuellePosition quellePosition, double versatzzeitMin, double verweilzeitMin){
                if(quellePosition == null){
                    throw new ArgumentNullException(nameof(quellePosition));
                }

                ((InternalQuellePosition)quellePosition).AufenthaltszeitMin = verweilzeitMin;
                ((InternalQuellePosition)quellePosition).VersatzzeitMin = versatzzeitMin;
                mProject.mModificationCollector.Modify<QuelleChanged>(quellePosition.Quelle).PositionsChange = true;
                mProject.mModificationCollector.Modify<QuellePositionChanged>(quellePosition).UnspecificChange = true;
            }

            /// <summary>
            /// A null material clears the shielding of this Quelle position only; the Quelle's own
            /// shielding is unaffected.
            /// </summary>
            public void SetAbschirmung(IQuellePosition quellePosition, Material material, double dickeM){
                if(material == null){
                    ((InternalQuellePosition)quellePosition).Abschirmung = null;
                }else{
                    ((InternalQuellePosition)quellePosition).Abschirmung = new Abschirmung(material, dickeM);
                }

                mProject.mModificationCollector.Modify<QuelleChanged>(quellePosition.Quelle).PositionsChange = true;
                mProject.mModificationCollector.Modify<QuellePositionChanged>(quellePosition).UnspecificChange = true;
            }

            /// <summary>
            /// Throws if the parent no longer contains the position. Otherwise it clears the
            /// references first, then records the change on the parent and the removal on the
            /// child.
            /// </summary>
            public void RemovePosition(IQuellePosition quellePosition){

                if(quellePosition == null){
                    throw new ArgumentNullException(nameof(quellePosition));
                }

                var internalQuellePosition = (InternalQuellePosition)quellePosition;
                IQuelle parent = internalQuellePosition.Quelle;
                if(!((InternalQuelle)parent).mPositionen.Remove(internalQuellePosition)){
                    throw new Exception($"Die Quelleposition '{internalQuellePosition.Name}' konnte nicht entfernt werden, da sie nicht gefunden wurde.");
                }

                RemoveQuellePositionReferences(quellePosition);

                mProject.mModificationCollector.Modify<QuelleChanged>(parent).PositionsChange = true;
                mProject.mModificationCollector.Modify<QuellePositionChanged>(quellePosition).Removed = true;
            }

            /// <summary>
            /// Takes effect on the next calculation; the change is recorded only as unspecific.
            /// </summary>
            public void SetRedFaktor(IQuelle quelle, double redFaktor){
                ((InternalQuelle)quelle).RedFaktor = redFaktor;
                mProject.mModificationCollector.Modify<QuelleChanged>(quelle).UnspecificChange = true;
            }

            public void SetAnzahlProTag(IQuelle quelle, int anzahlProTag){
                ((InternalQuelle)quelle).AnzahlProTag = anzahlProTag;
                mProject.mModificationCollector.Modify<QuelleChanged>(quelle).UnspecificChange = true;
            }
        }

        public IEnumerable<IQuelle> Quellen => mQuellen;
        private readonly List<InternalQuelle> mQuellen = new List<InternalQuelle>();

        /// <summary>
        /// Tracks, for each referenced object, the set of objects that refer to it, with both sides
        /// compared by reference. It lets a change to one object find its dependents without
        /// scanning every list.
        /// </summary>
        public class ReferenceManager<TReferenced, TReferencing>{
            private readonly Dictionary<TReferenced, HashSet<TReferencing>> mReferencingObjects = new Dictionary<TReferenced, HashSet<TReferencing>>(new ReferenceEquality<TReferenced>());

            public void AddReference(TReferenced referenced, TReferencing referencing){
                if(!mReferencingObjects.TryGetValue(referenced, out var items)){
                    // The set for a referenced object is created on its first reference.
                    mReferencingObjects[referenced] = items = new HashSet<TReferencing>(new ReferenceEquality<TReferencing>());
                }

                items.Add(referencing);
            }

            /// <summary>
            /// The same object for old and new returns without any change, so the caller must pass
            /// the old value before overwriting it.
            /// </summary>
            public void ChangeReference(TReferencing referencing, TReferenced oldReferenced, TReferenced newReferenced){
                if((object)oldReferenced == (object)newReferenced){
                    return;
                }
                RemoveReference(oldReferenced, referencing);
                AddReference(newReferenced, referencing);
            }

            /// <summary>
            /// Removing a missing pair does nothing. A set that becomes empty stays in the
            /// dictionary.
            /// </summary>
            public void RemoveReference(TReferenced referenced, TReferencing referencing){
                if(mReferencingObjects.TryGetValue(referenced, out var items)){
                    items.Remove(referencing);
                }
            }

            /// <summary>
            /// Returns the live set, not a copy, so adding or removing references while enumerating
            /// the result throws.
            /// </summary>
            public IEnumerable<TReferencing> GetReferencing(TReferenced referenced){
                if(mReferencingObjects.TryGetValue(referenced, out var ret)){
                    return ret;
                }

                return Enumerable.Empty<TReferencing>();
            }
        }

        /// <summary>
        /// Compares by reference and hashes with RuntimeHelpers.GetHashCode, so overridden Equals
        /// and GetHashCode on the element types play no part.
        /// </summary>
        private class ReferenceEquality<T> : IEqualityComparer<T>{
            public bool Equals(T x, T y){
                return (object)x == (object)y;
            }

            public int GetHashCode(T obj){
                return RuntimeHelpers.GetHashCode(obj);
            }
        }

        private class InternalSichtbereich : ISichtbereich{
            public string Name{get; set;}
            public Vector Min{get; set;}
            public Vector Max{get; set;}
        }

        /// <summary>
        /// Keeps mSichtbereiche sorted by name after every add and rename, and records a dedicated
        /// change type for each kind of edit.
        /// </summary>
        private class SichtbereichModifications : ISichtbereichModification{
            private readonly Project mProject;

            public SichtbereichModifications(Project project){
                mProject = project;
            }

            /// <summary>
            /// The name must not be null, because the sort below calls CompareTo on it. Min and Max
            /// are built from both corners through Vector.Min and Vector.Max.
            /// </summary>
            public ISichtbereich AddSichtbereich(string name, Vector min, Vector max){
                if(name == null){
                    throw new ArgumentNullException(nameof(name));
                }

                var sichtbereich = new InternalSichtbereich{
                    Name = name,
                    Min = Vector.Min(min, max),
                    Max = Vector.Max(min, max),
                };

                mProject.mSichtbereiche.Add(sichtbereich);
                // Re-sorting after each add keeps the list in name order; since SetName also
                // rejects null, CompareTo never runs on a null name.
                mProject.mSichtbereiche.Sort(CompareSichtbereiche);
                mProject.mModificationCollector.Add(new SichtbereichAddedRemoved(sichtbereich, AddRemove.Added));
                return sichtbereich;
            }

            private static int CompareSichtbereiche(InternalSichtbereich sb1, InternalSichtbereich sb2){
                return sb1.Name.CompareTo(sb2.Name);
            }

            public void RemoveSichtbereich(ISichtbereich sichtbereich){
                if(sichtbereich == null){
                    throw new ArgumentNullException(nameof(sichtbereich));
                }

                // Removing an unknown Sichtbereich does nothing and records nothing, unlike the
                // other Remove methods, which throw.
                if(mProject.mSichtbereiche.Remove((InternalSichtbereich)sichtbereich)){
                    mProject.mModificationCollector.Add(new SichtbereichAddedRemoved(sichtbereich, AddRemove.Removed));
                }
            }

            /// <summary>
            /// Both corners pass through Vector.Min and Vector.Max again, exactly as in
            /// AddSichtbereich.
            /// </summary>
            public void SetMinMax(ISichtbereich sichtbereich, Vector min, Vector max){
                if(sichtbereich == null){
                    throw new ArgumentNullException(nameof(sichtbereich));
                }

                var internalSichtbereich = (InternalSichtbereich)sichtbereich;
                internalSichtbereich.Min = Vector.Min(min, max);
                internalSichtbereich.Max = Vector.Max(min, max);
                mProject.mModificationCollector.Add(new SichtbereichMinMaxChanged(sichtbereich));
            }

            /// <summary>
            /// A rename re-sorts the list, so its position among the Sichtbereiche can change.
            /// </summary>
            public void SetName(ISichtbereich sichtbereich, string name){
                if(sichtbereich == null){
                    throw new ArgumentNullException(nameof(sichtbereich));
                }
                if(name == null){
                    throw new ArgumentNullException(nameof(name));
                }

                ((InternalSichtbereich)sichtbereich).Name = name;
                mProject.mSichtbereiche.Sort(CompareSichtbereiche);
                mProject.mModificationCollector.Add(new SichtbereichNameChanged(sichtbereich));
            }

            /// <summary>
            /// Null is accepted and clears the current Sichtbereich; selecting the one already
            /// current records nothing.
            /// </summary>
            public void SelectSichtbereich(ISichtbereich sichtbereich){
                if(mProject.CurrentSichtbereich == sichtbereich){
                    return;
                }
                mProject.CurrentSichtbereich = sichtbereich;
                mProject.mModificationCollector.Add(new SichtbereichSelectionChanged());
            }
        }

        public IEnumerable<ISichtbereich> Sichtbereiche => mSichtbereiche;
        private readonly List<InternalSichtbereich> mSichtbereiche = new List<InternalSichtbereich>();
        public ISichtbereich CurrentSichtbereich{get; private set;}

        public IEnumerable<IVerteilung> Verteilungen => mVerteilungen;
        private readonly List<InternalVerteilung> mVerteilungen = new List<InternalVerteilung>();

        /// <summary>
        /// Status and Progress are changed by VerteilungModifications and read by SaveVerteilungen,
        /// which saves Daten only when Status is Valid.
        /// </summary>
        public class InternalVerteilung : IVerteilung{
            public Vector mPosition;

            public double Aufloesung{get; set;}
            public int DatenWidth{get; set;}
            public float[] Daten{get; set;}
            public double Dim1{get; set;}
            public double Dim2{get; set;}
            public Ebene Dimensionen{get; set;}
            public string Name{get; set;}
            public double Progress{get; set;}
            public bool Visible{get; set;}
            public double X => mPosition.X;
            public double Y => mPosition.Y;
            public double Z => mPosition.Z;
            public VerteilungStatus Status{get; set;}

            public bool Raumkorrektur{get; set;}

            public bool Adaptiv{get; set;}

            public int Zeit{get; set;}

            public override string ToString(){
                return Name;
            }
        }

        /// <summary>
        /// Status moves through NoData on add, Valid when data is set by a caller such as
        /// LoadVerteilungen, and Dirty after a parameter, dimension or model change. Every
        /// transition records a VerteilungChanged flag.
        /// </summary>
        private class VerteilungModifications : IVerteilungModification{
            private readonly Project mProject;

            public VerteilungModifications(Project project){
                mProject = project;
            }

            /// <summary>
            /// Only Valid Verteilungen turn Dirty; NoData, Calculating and already Dirty ones are
            /// left alone and record nothing.
            /// </summary>
            public void MarkiereAlleVerteilungenDirty(){
                foreach(InternalVerteilung verteilung in mProject.mVerteilungen){
                    if(verteilung.Status == VerteilungStatus.Valid){
                        verteilung.Status = VerteilungStatus.Dirty;
                        mProject.mModificationCollector.Modify<VerteilungChanged>(verteilung).StatusChange = true;
                    }
                }
            }

            /// <summary>
            /// Zeit is normalized on the way in, and every new Verteilung starts as NoData until
            /// data and a status are set.
            /// </summary>
            public IVerteilung AddVerteilung(string name, Vector position, Ebene dimensionen, double dim1, double dim2, double aufloesung, bool sichtbar, bool raumKorrektur, bool adaptiv, int zeit){
                var verteilung = new InternalVerteilung{
                    Name = name ?? "",
                    mPosition = position,
                    Dim1 = dim1,
                    Dim2 = dim2,
                    Aufloesung = aufloesung,
                    Dimensionen = dimensionen,
                    Status = VerteilungStatus.NoData,
                    Visible = sichtbar,
                    Raumkorrektur = raumKorrektur,
                    Adaptiv = adaptiv,
                    Zeit = NormalisiereZeit(zeit),
                };
                mProject.mVerteilungen.Add(verteilung);
                mProject.mModificationCollector.Modify<VerteilungChanged>(verteilung).Added = true;
                return verteilung;
            }

            /// <summary>
            /// Stores the data without changing the status; LoadVerteilungen calls SetStatus
            /// separately to mark the data Valid.
            /// </summary>
            public void SetBerechneteDaten(IVerteilung verteilung, float[] daten, int datenWidth){
                if(verteilung == null){
                    throw new ArgumentNullException(nameof(verteilung));
                }

                var internalVerteilung = (InternalVerteilung)verteilung;
                internalVerteilung.DatenWidth = datenWidth;
                internalVerteilung.Daten = daten;
                mProject.mModificationCollector.Modify<VerteilungChanged>(internalVerteilung).DatenChange = true;
            }

            public void SetName(IVerteilung verteilung, string name){
                if(verteilung == null){
                    throw new ArgumentNullException(nameof(verteilung));
                }

                ((InternalVerteilung)verteilung).Name = name;
                mProject.mModificationCollector.Modify<VerteilungChanged>(verteilung).NameChanged = true;
            }

            public void SetVisible(IVerteilung verteilung, bool sichtbar){
                if(verteilung == null){
                    throw new ArgumentNullException(nameof(verteilung));
                }

                ((InternalVerteilung)verteilung).Visible = sichtbar;
                mProject.mModificationCollector.Modify<VerteilungChanged>(verteilung).VisibilityChange = true;
            }

            /// <summary>
            /// Marks the Verteilung Dirty whatever its previous status, so a NoData Verteilung also
            /// becomes Dirty.
            /// </summary>
            public void SetParameter(IVerteilung verteilung, bool raumKorrektur, bool adaptiv, int zeit){
                if(verteilung == null){
                    throw new ArgumentNullException(nameof(verteilung));
                }

                var internalVerteilung = (InternalVerteilung)verteilung;
                internalVerteilung.Zeit = NormalisiereZeit(zeit);
                internalVerteilung.Adaptiv = adaptiv;
                internalVerteilung.Raumkorrektur = raumKorrektur;
                internalVerteilung.Status = VerteilungStatus.Dirty;
                mProject.mModificationCollector.Modify<VerteilungChanged>(verteilung).ParameterChange = true;
            }

            /// <summary>
            /// Refused while the Verteilung is Calculating; otherwise it replaces all geometry and
            /// marks the Verteilung Dirty.
            /// </summary>
            public void SetDimensions(IVerteilung verteilung, Vector position, Ebene dimensionen, double dim1, double dim2, double aufloesung){
                if(verteilung == null){
                    throw new ArgumentNullException(nameof(verteilung));
                }
                if(verteilung.Status == VerteilungStatus.Calculating){
                    throw new InvalidOperationException($"Verteilung {verteilung.Name} kann nicht verändert werden, während sie berechnet wird.");
                }

                var internalVerteilung = (InternalVerteilung)verteilung;
                internalVerteilung.mPosition = position;
                internalVerteilung.Dim1 = dim1;
                internalVerteilung.Dim2 = dim2;
                internalVerteilung.Aufloesung = aufloesung;
                internalVerteilung.Dimensionen = dimensionen;
                internalVerteilung.Status = VerteilungStatus.Dirty;
                mProject.mModificationCollector.Modify<VerteilungChanged>(verteilung).DimensionsChange = true;
            }

            /// <summary>
            /// Every status change is recorded, and Finish passes StatusChange flags on to the
            /// scheduler.
            /// </summary>
            public void SetStatus(IVerteilung verteilung, VerteilungStatus status, double progress){
                if(verteilung == null){
                    throw new ArgumentNullException(nameof(verteilung));
                }

                var internalVerteilung = (InternalVerteilung)verteilung;
                internalVerteilung.Status = status;
                internalVerteilung.Progress = progress;
                mProject.mModificationCollector.Modify<VerteilungChanged>(verteilung).StatusChange = true;
            }

            /// <summary>
            /// Throws if the Verteilung is not in the list; its data files are left in place until
            /// the next save deletes them.
            /// </summary>
            public void RemoveVerteilung(IVerteilung verteilung){
                if(verteilung == null){
                    throw new ArgumentNullException(nameof(verteilung));
                }

                if(!mProject.mVerteilungen.Remove((InternalVerteilung)verteilung)){
                    throw new Exception($"Die Verteilung '{verteilung.Name}' konnte nicht entfernt werden, da sie nicht gefunden wurde.");
                }

                mProject.mModificationCollector.Modify<VerteilungChanged>(verteilung).Removed = true;
            }

            /// <summary>
            /// Maps any value to one of two settings: 16 and above give 24, everything below gives
            /// 8. For example, 12 becomes 8, and 16 becomes 24.
            /// </summary>
            private static int NormalisiereZeit(int zeit){
                //Berechnen, wo wir stehen
                if(zeit >= 16){
                    return 24;
                }else{
                    return 8;
                }
            }
        }
    }
}
