/*
 * Finds and reads game description XML files and the shared DTD from repositories, each of which
 * is a directory or a zip archive. It also reads the hiscore.dat index used to look up clones.
 * getRepositories builds the repository list once and caches it. getGameDescription searches that
 * list in order, follows a `sameas` redirect inside a found description, and otherwise tries the
 * game's clones; a shared list of tried names prevents loops. getDocumentFromGameDescription
 * parses a description and loads the DTD text only when its DOCTYPE names a .dtd file.
 */
using System;
using System.Collections.Generic;

using System.Xml;

using hi2txt.lang_java;
using hi2txt.lang_common.io;
using hi2txt.wellano.common.io;

using System.Text.RegularExpressions;

using hi2txt.lang_java.io;
using hi2txt.lang_common.util;

using hi2txt.wellano.common.xml;
using hi2txt.lang_java.util.regex;
using hi2txt.lang_java.lang;


using hi2txt.lang_java.util;

using System.Collections;

using System.IO.Compression;

using System.Text;


using IOException = System.IO.IOException;

using Stream = System.IO.Stream;
using StreamReader = System.IO.StreamReader;

using FileStream = System.IO.FileStream;


namespace hi2txt.wellano.hi2txt.model
{
	public class FileStructure
	{
		/// <summary>
		/// These names are const fields, so the static list holds all three archive names even
		/// though it is declared before them.
		/// </summary>
		private static IList<string> ZIPPED_REPOSITORY_FILES = new List<string>() { REPOSITORY_ZIP, REPOSITORY_ZIP2, REPOSITORY_ZIP3 };

		/// <summary>
		/// Instance list that getRepositories fills on its first call.
		/// </summary>
		private IList<string> REPOSITORY_DIRS = new List<string>();

		private IList<HiscoredatEntry>	hiscoredat		= null;
		/// <summary>
		/// The restriction the cached entries were read with; readHiscoredat compares against it to
		/// decide whether to read again.
		/// </summary>
		private string					hiscoredat_gameRestriction	= null;
		private string					hiscoredatPath 	= "";
		private string					dtd				= null;
		private string					descriptionDB	= null;

		private const string			REPOSITORY_ZIP	= "hi2txt.zip";
		private const string			REPOSITORY_ZIP2	= "hiscore.zip";
		private const string			REPOSITORY_ZIP3	= "HiToText.zip";
		private const string			REPOSITORY_ONGOING	= "ongoing";
		
		private IList<string>			mRepositories	= null;

		/// <summary>
		/// Captures the quoted name ending in .dtd on a DOCTYPE line; e.g. `&lt;!DOCTYPE hi2txt
		/// SYSTEM "hi2txt.dtd"&gt;` gives "hi2txt.dtd".
		/// </summary>
		private const string     PATTERN_DTD = ".*\"(.*\\.dtd)\".*";

		public FileStructure()
		{
		}

		public FileStructure(string hiscoredatPath, string descriptionDB)
		{
			this.hiscoredatPath = hiscoredatPath;
			this.descriptionDB = descriptionDB;
		}

		public FileStructure setHiscoredat(string hiscoredat)
		{
			this.hiscoredatPath = hiscoredat;
			return this;
		}

		public FileStructure setDescriptionDB(string description)
		{
			this.descriptionDB = description;
			return this;
		}

		public IList<HiscoredatEntry> readHiscoredat(string gameRestriction)
		{
			IList<HiscoredatEntry> result = new List<HiscoredatEntry>();

			if (hiscoredatPath != null
					&& hiscoredatPath.length() > 0)
			{
				// Reads again only when nothing is cached or a non-null restriction differs from
				// the cached one, and a null restriction reuses any cache. E.g. after a read for
				// "a", a call with "b" reads again, while a call with null returns the entries for
				// "a". A failed read logs, returns an empty list and leaves the old cache in
				// place.
				if (hiscoredat == null
						|| (gameRestriction != null && !gameRestriction.equals(hiscoredat_gameRestriction)))
				{
					FileX hiscoreFile = new FileX(hiscoredatPath);

					try
					{
						hiscoredat = Hiscoredat.read(hiscoreFile, gameRestriction);
						result = hiscoredat;
						hiscoredat_gameRestriction = gameRestriction;
					}
					catch (IOException ex)
					{
						Log.err("Unable to read hiscore.dat file: " + ex.Message);
					}
				}
				else
				{
					return hiscoredat;
				}
			}

			return result;
		}

		private string getDTD()
		{
			if (dtd != null
					&& dtd.length() > 0)
			{
				return dtd;
			}

			// The first repository with non-empty content wins and is cached; when none has the
			// file, nothing is cached and a later call searches again.
			foreach (string repository in getRepositories())
			{
		        string content = getFileContent(repository, "hi2txt.dtd");
				if ((content != null)
						&& content.length() > 0)
				{
					dtd = content;
					return dtd;
				}
			}

			return null;
		}

		public string getGameDescription(string game)
		{
			IList<string> tried = new List<string>();

			return _getGameDescription(game, tried);
		}

		private string _getGameDescription(string game, IList<string> tried)
		{
			// The name is recorded before searching, so a sameas or clone chain that leads back
			// here stops instead of recursing forever.
			tried.add(game);

		    string result = null;

			foreach (string repository in getRepositories())
			{
		        result = getFileContent(repository, game + ".xml");
				if (result != null && result.length() > 0)
				{
					break;
				}
			}

			// if sameas tag
			if (result != null && result.length() > 0)
			{
				// A sameas target that resolves replaces this description; one that resolves to
				// nothing leaves this description as the result.
				string sameas = getSameasFromGameDescription(result);
				if (sameas != null && sameas.length() > 0
						&& !tried.contains(sameas))
				{
					string sameasResult = _getGameDescription(sameas, tried);
					if (sameasResult != null && sameasResult.length() > 0)
					{
						return sameasResult;
					}
				}
			}

			if (result != null && result.length() > 0)
			{
				return result;
			}

			// clone lookup
			IList<HiscoredatEntry> hiscoreDat = readHiscoredat(game);
			if (hiscoreDat != null)
			{
				foreach (string clone in Hiscoredat.getClones(hiscoreDat, game))
				{
					if (!tried.Contains(clone))
					{
						result = _getGameDescription(clone, tried);
						if (result != null && result.length() > 0)
						{
							return result;
						}
					}
				}
			}

			return null;
		}

		public IList<string> getRepositories()
		{
			if (this.mRepositories != null) {
				return this.mRepositories;
			}

			IList<string> result = new List<string>();

		    // Search order: the description folder, its ongoing subfolder, its parent, then the
		    // program's root and the working directory.
		    if ((descriptionDB != null)
		    		&& (descriptionDB.length() > 0))
		    {
		      	REPOSITORY_DIRS.add(descriptionDB);
		      	REPOSITORY_DIRS.add(PathX.combine(descriptionDB, REPOSITORY_ONGOING));
		      	REPOSITORY_DIRS.add(PathX.combine(descriptionDB, ".."));
		    }
		    
		    REPOSITORY_DIRS.add(CmdManager.getAbsoluteRootPath());
		    REPOSITORY_DIRS.add(CmdManager.getWorkingDirPath());

		    string pthDir = null;

		    foreach (string dir in REPOSITORY_DIRS)
		    {
		    	// The root and working directory are never added themselves, only the archives
		    	// inside them. Other folders are added if they exist, using canonical paths so
		    	// duplicates are skipped.
		    	if (!dir.equals(CmdManager.getAbsoluteRootPath()) && !dir.equals(CmdManager.getWorkingDirPath()))
		    	{
		    		pthDir = new FileX(dir).getCanonicalPath();
					if (new FileX(pthDir).exists()
							&& !result.contains(pthDir))
					{
						result.add(pthDir);
					}
		    	}
		
				// Each directory is also checked for the three archive names, which are listed
				// right after the folder itself.
				foreach (string file in ZIPPED_REPOSITORY_FILES)
				{
					pthDir = new FileX(PathX.combine(dir, file)).getCanonicalPath();
					if (new FileX(pthDir).exists()
							&& !result.contains(pthDir))
					{
						result.add(pthDir);
					}
				}
			}

			// Cached for the object's lifetime, so a later setDescriptionDB has no effect on the
			// search.
			mRepositories = result;

			return result;
		}

		private string getSameasFromGameDescription(string gameDescription)
		{
			string sameas = null;

			XmlDocument gameDescriptionDocument = getDocumentFromGameDescription(gameDescription);
			if (gameDescriptionDocument != null)
			{
				XmlNode hi2txtNode = XMLFactory.getChildByTagName(gameDescriptionDocument, "hi2txt");
				XmlNode sameasNode = XMLFactory.getChildByTagName(hi2txtNode, "sameas");

				if (sameasNode != null)
				{
					string sameasId = XMLFactory.getAttributeN(sameasNode, "id");
					if (sameasId != null)
					{
						sameas = sameasId;
						Log.trace("description is using clone: " + sameas);
					}
				}
			}

			return sameas;
		}

		private static string stream2String(Stream stream)
		{
			StringBuilder sb = new StringBuilder(2048);
			// Lines are joined again with the platform newline, added after each line, so the
			// original line endings are not kept.
			StreamReader reader = new StreamReader(stream, Encoding.UTF8);
			string line = reader.ReadLine();
			while(line!=null)
			{
		        sb.append(line);
		        sb.append(Environment.NewLine);

				line = reader.ReadLine();
			}
			return sb.toString();
		}

		public XmlDocument getDocumentFromGameDescription(string gameDescription)
	    {
	    	if ((gameDescription != null)
	    			&& !gameDescription.isEmpty())
	    	{
		        bool hasDTD = false;
		        string dtd = null;

		        try
		        {
		          	System.IO.StringReader reader = new System.IO.StringReader(gameDescription);

		          	string line;
	          		// Only the first DOCTYPE line matters; scanning stops there whether or not a
	          		// .dtd name matched.
	          		while ((line = reader.ReadLine()) != null)
	          		{
		              	if (line.trim().startsWith("<!DOCTYPE "))
		              	{
		                	hasDTD = true;

		                	MatchCollection matcher = Regex.Matches(line, PATTERN_DTD);
		                	if (!Matcher.matches(matcher)) break;
		                	dtd = matcher[0].Groups[1].Value;
		                	break;
		                }
		              }
		              reader.Close();
		        }
		        catch (System.IO.FileNotFoundException ex)
		        {
		          	Log.err("unable to read xml file: " + ex.Message);
		          	return null;
		        }
		        catch (IOException ex)
		        {
		          	Log.err("unable to read xml file: " + ex.Message);
		          	return null;
		        }

		        XmlDocument result = null;

		        try
		        {
		          	// The DTD text is fetched only when a .dtd name was found. A DOCTYPE without
		          	// one still passes hasDTD as true, with no DTD text.
		          	string _dtd = ((dtd != null) && (dtd.length() > 0)) ? getDTD() : null;
					result = XMLFactory.getDocument(gameDescription, hasDTD, _dtd);
		        }
		        catch (Exception ex)
		        {
		        	Log.err("unable to find DTD file: " + ex.Message);
					return null;
		        }

		        return result;
	    	}

		    return null;
		}

		public static string getGameName(string pPath)
	    {
	    	FileX file = new FileX(pPath);
	    	// For a file inside a folder whose parent is named nvram, the game comes from that
	    	// folder's name; otherwise it comes from the file's own name. E.g. nvram/pacman/data
	    	// passes "pacman" to FileFactory.getBasename.
	    	if (file.isFile()
	    			&& file.getParentFile().getParentFile().getName().equals("nvram"))
	    	{
  				return FileFactory.getBasename(file.getParentFile().getName());
	    	}

  			return FileFactory.getBasename(file.getName());
	    }

		private string getFileContent(string repository, string filename)
		{
			string result = null;

			// Directory repositories read the file by exact path. Zip repositories match on the
			// entry's bare file name, so the first entry with that name in any folder of the
			// archive is used.
			if (new FileX(repository).isDirectory())
			{
		    	FileX file = new FileX(PathX.combine(repository, filename));

		    	if (file.exists())
		    	{
		    		if(file.getAbsolutePath().endsWith(".dtd"))
		    		{
				        Log.trace("reading dtd from file: " + file.getAbsolutePath());
					}
					else
					{
						Log.trace("reading a description from file: " + file.getAbsolutePath());
					}
					FileStream fis = System.IO.File.OpenRead(file.getAbsolutePath());
					result = stream2String(fis);
					fis.Close();
		    	}
			}
			else if (new FileX(repository).isFile()
					&& repository.endsWith(".zip"))
			{
				string zipFile = new FileX(repository).getAbsolutePath();

				using ZipArchive archive = ZipFile.OpenRead(repository);
				foreach (ZipArchiveEntry entry in archive.Entries)
				{
					if (entry.Name.equals(filename))
					{
						if (filename.endsWith(".dtd"))
						{
							Log.trace("reading dtd from file: " + zipFile + ", entry " + entry.FullName);
						}
						else
						{
							Log.trace("reading a description from file: " + zipFile + ", entry " + entry.FullName);
						}
						Stream stream = entry.Open();
						result = stream2String(stream);
						stream.Close();
						break;
					}
				}
			}

			return result;
		}

		public IList<string> getGamesList(string repository)
		{
		    IList<string> gamesList = new List<string>();

		    if (new FileX(repository).isDirectory())
		    {
		    	FileX[] fichiers = new FileX(repository).listFiles(new ExtensionFilter("xml"));
		    	for (int i = 0; i < fichiers.Length; i++)
		    	{
		    		gamesList.add(fichiers[i].getName());
		    	}
		    }
		    else if (new FileX(repository).isFile()
		    				&& repository.endsWith(".zip"))
		    {
				using ZipArchive archive = ZipFile.OpenRead(repository);
				foreach (ZipArchiveEntry entry in archive.Entries)
				{
					// Every entry ending in .xml, in any folder of the archive, is listed by its
					// bare name with the extension, so equal names in different folders appear
					// twice.
					if (entry.Name.endsWith(".xml"))
					{
						gamesList.add(entry.Name);
					}
				}
		    }

			// A path that is neither a directory nor a .zip file gives an empty list.
			return gamesList;
		}
	}
}
