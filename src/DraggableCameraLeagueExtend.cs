/*
 * Builds and rebuilds a scrolling league list from JSON rows under a grid, and reuses a small pool
 * of row content objects. Each row gets a container from parentRowPrefab whose VisibleCheck child
 * carries the DragRowExtend script. Only the first cachedRowNum rows also get a content child from
 * rowPrefab, and each of those is kept in cacheRows with its index. Later calls compare the new
 * count with prevNumRow, append or destroy containers at the end, and then rebind the pooled
 * children to the leading rows. The grid is reset once, after all rows have been added or removed.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Boomlagoon.JSON;

public class DraggableCameraLeagueExtend : DraggableCameraExtend
{
	public override void Init (int numRow, List<JSONObject> rowDatas,GameObject parent)
	{	
		this.parent=parent;
		bool isNewRowMoreThanCurrentRow = false;
		bool isOldRowMoreThanCurrentRow = false;
		draggableCamera.isNewDrag = true;
		int newRowNum = 0;
		currentNumRow = numRow;

		// A non-empty array means an earlier call already built the list, so this call takes the
		// update path. newRowNum is the signed change in row count: 12 rows after 10 gives 2, and
		// 5 after 10 gives -5.
		if(listRowScripts != null && listRowScripts.Length>0)
		{
			isNew = false;
			newRowNum = numRow - prevNumRow;
			if(newRowNum>0)
				isNewRowMoreThanCurrentRow = true;
			if(newRowNum<0)
				isOldRowMoreThanCurrentRow = true;
			
		}
		
		if(isNew)
		{	
			// rowDatas needs at least numRow entries, because each new row reads rowDatas[i].
			listRowScripts = new DragRowExtend[numRow];

			cacheRows.Clear();
			
			for(int i = 0, imax = listRowScripts.Length;i<imax;i++)
			{
				row = NGUITools.AddChild(grid.gameObject,parentRowPrefab);
				rowScript = row.transform.Find("VisibleCheck").GetComponent<DragRowExtend>();
				listRowScripts[i] = rowScript;
				
				rowScript.Init(this,rowDatas[i]);
				
				row.name = Utils.GetSortCharacters3(i);
				row.transform.localScale = Vector3.one;
				row.transform.parent = grid.transform;

				// Only the first cachedRowNum rows get content, and boundBottom ends at the last
				// of them: 20 rows with cachedRowNum 8 leaves boundBottom at 7.
				if(i < cachedRowNum)
				{
					child = NGUITools.AddChild(row,rowPrefab);
					child.name = "child";
					// UIDragCamera forwards drags on the row content to this list's camera.
					child.GetComponent<UIDragCamera>().draggableCamera = draggableCamera;
					
					rowScript.AddChild(child);
					rowScript.UpdateRowData(i,this.parent);
					cacheRows.Add(new RowChildData(i,child));

					boundBottom = i;
					
				}
			

				if(i == imax -1)
					draggableCamera.widgetsToCalculate[1] = row.transform.Find("VisibleCheck").GetComponent<UIWidget>();


			}
		}
		else
		{
			if(isNewRowMoreThanCurrentRow)
			{
				Array.Resize(ref listRowScripts,numRow);
				
				
				
				// New containers are placed from index prevNumRow onward and start with no content
				// child. The loop below gives them one if they fall inside the cache range.
				for(int i =0; i<newRowNum; i++)
				{
					row = NGUITools.AddChild(grid.gameObject,parentRowPrefab);
					rowScript = row.transform.Find("VisibleCheck").GetComponent<DragRowExtend>();
					listRowScripts[prevNumRow + i] = rowScript;

					rowScript.Init(this,rowDatas[prevNumRow + i]);
					
					row.name = Utils.GetSortCharacters3(prevNumRow + i);
					row.transform.localScale = Vector3.one;
					row.transform.parent = grid.transform;
				}
				
				
				
				
			}
			for(int i=0; i<rowDatas.Count; i++)
			{
				listRowScripts[i].Init(this,rowDatas[i]);
				if(i < cachedRowNum)
				{
					boundBottom = i;
					
					//when boundBottom > cacheRow, need to add new cache row
					if(i > cacheRows.Count-1)
					{
						if(i < cachedRowNum)
						{
							child = NGUITools.AddChild(listRowScripts[i].transform.parent.gameObject,rowPrefab);
							child.name = "child";
							child.GetComponent<UIDragCamera>().draggableCamera = draggableCamera;
							
							listRowScripts[i].AddChild(child);
							listRowScripts[i].UpdateRowData(i,parent);
							cacheRows.Add(new RowChildData(i,child));

						}
					}
					else
					{
						//update current cache row
						cacheRows[i].UpdateRowIndex(i);
						// Moves the pooled child that already exists at this index onto the row,
						// so rows inside the cache range are not instantiated again.
						listRowScripts[i].AddChild(cacheRows[i].childPrefab);
						listRowScripts[i].UpdateRowData(i,parent);
					}
				}
				else
				{
					listRowScripts[i].RemoveChild();
				}
			}
			if(isOldRowMoreThanCurrentRow)
			{
				for(int i=1; i<=(-newRowNum); i++)
				{
					
					// Walks back from the last old row and drops a cacheRows entry only when the
					// destroyed index is below the cache count. With 10 rows, 8 cached, shrinking
					// to 5 removes the entries for indices 7, 6 and 5, which leaves 5.
					if(listRowScripts.Length - i < cacheRows.Count)
						cacheRows.RemoveAt(cacheRows.Count-1);
					listRowScripts[listRowScripts.Length-i].RemoveChild();
					UnityEngine.Object.Destroy(listRowScripts[listRowScripts.Length - i].transform.parent.gameObject);
					listRowScripts[listRowScripts.Length-i] = null;
				}
				Array.Resize(ref listRowScripts,numRow);
			}		
			
		}
		boundTop = 0;

		if(listRowScripts.Length > 0)
			draggableCamera.widgetsToCalculate[1] = listRowScripts[listRowScripts.Length-1].GetComponent<UIWidget>();

		// Stored as the data count, which the next call subtracts from numRow.
		prevNumRow = rowDatas.Count;
		
		grid.Reset();
	}
}
