using System;
using System.Collections.Generic;
using Microsoft.DirectX;
using System.Windows.Forms;
using System.Drawing;

namespace JigsawPuzzle
{
	/// <summary>
	/// the aim of this class is to position the pieces in a pleasant way, as they enter 
	/// the play area for the first time
	/// e.g. you have count of unlinked pieces
	/// 0. Will stop many methods from doing anything if there are no pieces of the matching link status
	/// Rows. you divide the space into rows similar to a rectangular puzzle.you refresh linked
	/// ShufflePiecesOrder. swap every piece, which is a crude shuffling algorithm
	/// Disarrange. randomly puts pieces in window
	/// ArrangeOnTheSides. they will enter the space at the side to avoid blocking
	/// ArrangeCompact. pieces are put at the first position on a 10 pixel grid
	/// that doesn't intersect with previous ones - potentially this could loop through the whole area
	/// LinkAll. simply link them all up, could be better than making them crowd into the corner
	/// </summary>
	class ArrangeJigsawPuzzlePieces
	{
        public static readonly int CountPieces_ALL = 0;
        public static readonly int CountPieces_LINKED = 1;
        public static readonly int CountPieces_UNLINKED = 2;


        /// <summary>
        /// completely arrange pieces in order so that new users don't feel puzzled visually seeing too many pieces
        /// </summary>
        /// <param name="_pieces"></param>
        /// 
        public static void ShufflePiecesOrder( List<Piece> _pieces)
        {
			//we shuffle up the pieces so that they don't look like a complete puzzle when they first get opened
			//we pick a num randomly and swap them round
//			it would be more efficient if we went through the pieces and then swapped randomly with some earlier swapped piece
			//this would mean we shouldn't get too many swaps
			//this method is a crude way of moving every piece once
			//it either needs to be rewritten or more swaps made to better randomise the order

			Random r = new Random((int)DateTime.Now.ToBinary());
            for (int i = 0; i < _pieces.Count; i++)
            {
				int p = r.Next(_pieces.Count);
				Piece save = _pieces[i];
				_pieces[i] = _pieces[p];
				_pieces[p] = save;
			}
        }
        public static void RefreshPiecesWithLinks(ref List<Piece> _pieces)
        {
            for (int a = 0; a < _pieces.Count; a++)
            {
                Piece p = _pieces[a];

                for (int i = 0; i < p.m_linked.Count; i++)
                {
                    Piece linked = p.m_linked[i];
                    // A linked piece is placed at its owner's screen position plus the offset the
                    // two have in the original picture, so a group keeps its shape.
                    linked.m_onscreen.X = p.m_onscreen.X - (p.m_orig.X - linked.m_orig.X);
                    linked.m_onscreen.Y = p.m_onscreen.Y - (p.m_orig.Y - linked.m_orig.Y);
                }
            }
        }
        public static List<Piece> ArrangeInRows( List<Piece> _piecesOrig, Rectangle _box)
        {
            List<Piece> unlinked = FindUnlinkedPieces(_piecesOrig);

            if (unlinked.Count > 0)
            {
				int cols = (int)System.Math.Sqrt(unlinked.Count);
				// Rows are rounded up so every piece gets a cell; with 10 pieces and 3 columns
				// that makes 4 rows.
				int rows = (unlinked.Count - 1) / cols + 1;

				// Dividing by cols + 1 leaves a spare slot of margin; with 10 pieces, cols is 3,
				// rows is 4, and a 400 wide box gives xd of 100.
				int xd = _box.Width / (cols + 1);
				int yd = _box.Height / (rows + 1);

				ShufflePiecesOrder(unlinked);


                int iPieceCounter = 0;
                for (int j = 0; j < rows; j++)
                {
                    for (int i = 0; i < cols; i++)
                    {

                        if (iPieceCounter < unlinked.Count)
                        {
                            Piece p = unlinked[iPieceCounter];

                            p.m_onscreen.X = i * xd + _box.X;
                            p.m_onscreen.Y = j * yd + _box.Y;
                        }
						// The counter advances even past the last piece, so cells left over in the
						// final row stay empty.
						iPieceCounter++;
                    }
                        
                }
                // Linked pieces were not moved above, so they are snapped back to their owners
                // here.
                RefreshPiecesWithLinks(ref _piecesOrig);

            }
			return unlinked;
        }

        public static List<Piece> FindUnlinkedPieces( List<Piece> _piecesOrig)
        {
            List<Piece> unlinked = new List< Piece>();
            for (int i = 0; i < _piecesOrig.Count; i++)
            {
                Piece p = _piecesOrig[i];
				if (p.m_linked.Count == 0)
				{
					unlinked.Add(p);
				}
            }
            return unlinked;
        }

        internal static void Disarrange(List<Piece> _pieces, Rectangle _box)
        {
            Random r = new Random((int)DateTime.Now.ToBinary());
            for (int i = 0; i < _pieces.Count; i++)
            {
                Piece p= _pieces[i];
                // The piece's size is taken off the range so it stays inside the box; a box
                // narrower than the piece makes Next throw.
                p.m_onscreen.X = r.Next(_box.Width-p.m_onscreen.Width)+_box.X;
                p.m_onscreen.Y = r.Next(_box.Height - p.m_onscreen.Height)+_box.Y;

            }
            RefreshPiecesWithLinks(ref _pieces);
        }

		public static int[] CountPieces( List<Piece> _piecesOrig)
		{
			int[] rslt = new int[3];

			if (_piecesOrig == null)
			{
				rslt[CountPieces_ALL] = rslt[CountPieces_LINKED] = rslt[CountPieces_UNLINKED] = 0;
				return rslt;
			}
            for (int i = 0; i < _piecesOrig.Count; i++)
            {
                Piece p = _piecesOrig[i];
                rslt[CountPieces_ALL]++;

				if (p.m_linked.Count > 0)
				{
                    // A group counts its owner plus each linked piece, while the first entry
                    // counts only list entries, so the linked and unlinked counts need not add up
                    // to it.
                    rslt[CountPieces_LINKED] += p.m_linked.Count+1;
				}
				else
				{
                    rslt[CountPieces_UNLINKED]++;
				}

            }

			return rslt;
		}

        internal static void ArrangeOnTheSide(List<Piece> _piecesOrig, Rectangle _box)
        {
            List <Piece> unlinked= FindUnlinkedPieces(_piecesOrig);

            if (unlinked.Count == 0)
            {
                return;
            }

            // A first grid is sized from the piece count, then its middle third is treated as a
            // hole and the grid is resized to hold the pieces plus the hole.
            int d = (int)System.Math.Sqrt(unlinked.Count );

            int n_x = (unlinked.Count - 1) / d + 1;

            int d2 = d/3;
            int d3 = d / 3*2;

            int n_y2 = n_x/3;
            int n_y3 = n_x / 3*2;

            // With 16 pieces, d is 4 and n_x is 4, so d2 is 1, d3 is 2, n_y2 is 1, n_y3 is 2, and
            // the hole holds 1 cell.
            int n_hole = (d3-d2)*(n_y3-n_y2);
            
            d = (int)System.Math.Sqrt(unlinked.Count+n_hole);

             n_x = (unlinked.Count + n_hole - 1) / d + 1;


            int xd = _box.Width / (d + 1);
            int yd = _box.Height / (n_x + 1);

            ShufflePiecesOrder(unlinked);


            int iPieceCounter = 0;
            for (int j = 0; j < n_x; j++)
            {
                for (int i = 0; i < d; i++)
                {
                    // The upper bounds are exclusive, so exactly n_hole cells are skipped.
                    if (i >= d2 && i < d3 && j >= n_y2 && j < n_y3)
                    {

                    }
                    else
                    {


                        if (iPieceCounter < unlinked.Count)
                        {
                            Piece p = unlinked[iPieceCounter++];

                            p.m_onscreen.X = i * xd + _box.X;
                            p.m_onscreen.Y = j * yd + _box.Y;
                        }
                    }
                }
                RefreshPiecesWithLinks(ref _piecesOrig);
            }
            
        }

        internal static void Unlink(ref List<Piece> _pieces)
        {
			List<Piece> unlinkedpieces = new List<Piece>();
			for (int i = 0; i < _pieces.Count; i++)
			{
				Piece p = _pieces[i];
				unlinkedpieces.Add(p);
				for (int j = 0; j < p.m_linked.Count; j++)
				{
					Piece l = p.m_linked[j];
					unlinkedpieces.Add(l);

				}
			}
			for (int i = 0; i < _pieces.Count; i++)
			{
				Piece p = _pieces[i];
				p.m_linked.Clear();
			}
 
			// The caller's list is replaced by one holding every piece on its own, which is why
			// the list is passed by ref.
			_pieces = unlinkedpieces;

        }

        internal static void ArrangeCompact(List<Piece> _pieces, Rectangle _box)
        {
            ShufflePiecesOrder(_pieces);
			for (int i = 0; i < _pieces.Count; i++)
			{
				Piece p = _pieces[i];
				bool placed = false;
				// Both loops step 10 pixels; each piece takes the first cell that meets none of
				// the pieces already placed before it, and if none is free it keeps the last cell
				// tried.
				for (int x = 0; x < _box.Width && !placed; x+=10)
				{
					for (int y = 0; y < _box.Height && !placed; y+=10)
					{
						p.m_onscreen.X = x + _box.X;
						p.m_onscreen.Y = y + _box.Y;
						bool overlaps = false;
						for (int j = 0; j < i; j++)
						{
							Piece p2 = _pieces[j];
							if (p.m_onscreen.IntersectsWith(p2.m_onscreen))
							{
								overlaps = true;
								break;
							}
						}
						if (!overlaps)
						{
							placed = true;
						}
					}
				}
			}

			RefreshPiecesWithLinks(ref _pieces);
        }

        internal static void LinkAll(ref List<Piece> _pieces)
		{
			//put all links into onepiece
			List<Piece> newLinks = new List<Piece>();
			for (int i = 0; i < _pieces.Count; i++)
			{
				Piece p = _pieces[i];

				newLinks.Add(p);
				for (int j = 0; j < p.m_linked.Count; j++)
				{
					Piece p2 = p.m_linked[j];
					newLinks.Add(p2);
				}
			}

			//put the linked piece onscreen at a not random place
			Piece first = newLinks[0];
			first.m_onscreen.X = 100;
			first.m_onscreen.Y = 100;

			//add all other links into this place
			newLinks.Remove(first);
			// Every other piece loses its own links so only the owner holds the group.
			first.m_linked = newLinks;

			//make sure the others point to the original one;
			for (int i = 0; i < first.m_linked.Count; i++)
			{
				Piece p = first.m_linked[i];
				p.m_linked.Clear();
			}

			//make the new linked pieces array
			List<Piece> newPieces = new List<Piece>();
			newPieces.Add(first);
			// The caller's list is replaced by a list holding just the owner, which is why the
			// list is passed by ref.
			_pieces = newPieces;

			//refreh linked pieces onscreen
			RefreshPiecesWithLinks(ref _pieces);
		}
    }
}
